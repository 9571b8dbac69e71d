// Stand-in for the engine's UnityEngine.Rendering namespace: the code imports it; its one type here,
// SortingGroup, only holds its sorting order, as nothing is drawn.
using System;

namespace UnityEngine.Rendering
{
    public partial class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}
