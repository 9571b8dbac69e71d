using System;
using System.Collections;
using UnityEngine;

namespace Map.MinimapView
{
    /// <summary>
    /// The map preview shown over a room. Other UI reads its static flags to tell whether it covers
    /// the game.
    /// </summary>
    public class MapPreviewOpenClose : MonoBehaviour
    {
        public static bool isOpen = false;
        /// <summary>
        /// Stays set until the end of the frame the preview closes in, so that frame's input still
        /// counts as blocked.
        /// </summary>
        public static bool wasOpenThisFrame = false;
        public static Action<bool> onMapPreviewToggled = open => { };

        [SerializeField] private GameObject _previewContainer;

        public void CloseMapUI()
        {
            if (_previewContainer != null)
            {
                _previewContainer.SetActive(false);
            }
            if (!isOpen)
            {
                return;
            }
            isOpen = false;
            onMapPreviewToggled(false);
            StartCoroutine(MarkClosedAtEndOfFrame());
        }

        private IEnumerator MarkClosedAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            wasOpenThisFrame = false;
        }

        private void OnDestroy()
        {
            isOpen = false;
            wasOpenThisFrame = false;
        }
    }
}
