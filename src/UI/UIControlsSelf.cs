using UnityEngine;

namespace UI
{
    /// <summary>
    /// A sub-panel that closes itself: its close button (clicked, or mapped to the cancel action by
    /// MapButtonToInput) calls Close, which hides the panel and raises OnClosePressed so whoever
    /// opened it can let go and give the focus back.
    /// </summary>
    public class UIControlsSelf : MonoBehaviour
    {
        public delegate void ClosePressed();
        public static ClosePressed OnClosePressed;

        /// <summary>
        /// Hidden first, so a listener that selects its own control skips the ones inside this panel.
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);
            OnClosePressed?.Invoke();
        }
    }
}
