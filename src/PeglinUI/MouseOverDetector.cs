/*
 * Turns Unity's per-frame OnMouseOver and OnMouseExit callbacks into one entered event and one
 * exited event per hover, each passing this GameObject.
 */
using UnityEngine;

namespace PeglinUI
{
    public class MouseOverDetector : MonoBehaviour
    {
        public LayerMask UiLayerMask;

        public delegate void MouseEvent(GameObject gameObject);
        public MouseEvent OnMouseEntered;
        public MouseEvent OnMouseExited;

        /// <summary>
        /// Set by the first OnMouseOver of a hover so later frames do not raise entered again;
        /// OnMouseExit clears it.
        /// </summary>
        bool mouseEnteredCalled;

        void OnMouseOver()
        {
            if (!mouseEnteredCalled)
            {
                OnMouseEntered?.Invoke(gameObject);
                mouseEnteredCalled = true;
            }
        }

        void OnMouseExit()
        {
            OnMouseExited?.Invoke(gameObject);
            mouseEnteredCalled = false;
        }
    }
}
