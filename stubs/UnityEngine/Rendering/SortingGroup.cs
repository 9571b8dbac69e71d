// Stand-in for the engine's UnityEngine.Rendering namespace: the code imports it but calls nothing in
// it; SortingGroup is its one type here, so that the namespace exists. Nothing is drawn.
using System;

namespace UnityEngine.Rendering
{
    public partial class SortingGroup : Behaviour
    {
    }
}
