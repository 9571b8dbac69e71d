// Stand-in for the engine's editor gizmos (UnityEngine.Gizmos): only the editor draws them, so the
// calls do nothing here.
using System;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
