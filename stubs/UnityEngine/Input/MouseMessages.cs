// Stand-in for the engine's mouse messages to colliders (OnMouseEnter, OnMouseOver, OnMouseExit):
// each frame the objects whose 2D colliders lie under the host's pointer (world units) get them, as
// the engine sends them to what the mouse is over.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class MouseMessages
    {
        private static HashSet<GameObject> _over = new HashSet<GameObject>();

        [ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.TweenStep += (dt, unscaledDt) => Step();
            EngineLoop.ResetAll += () => _over = new HashSet<GameObject>();
        }

        private static void Step()
        {
            var now = new HashSet<GameObject>();
            foreach (Collider2D collider in PhysicsWorld2D.OverlapPoint(HostInput.Pointer))
            {
                now.Add(collider.gameObject);
            }
            foreach (GameObject go in _over)
            {
                if (go != null && !now.Contains(go)) go.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
            }
            foreach (GameObject go in now)
            {
                if (!_over.Contains(go)) go.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
                if (go != null) go.SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
            }
            _over = now;
        }
    }
}
