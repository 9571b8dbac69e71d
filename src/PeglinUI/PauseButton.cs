using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class PauseButton : MonoBehaviour
    {
        Button _button;
        PauseMenu _pauseMenu;

        /// <summary>
        /// The listener is removed before it is added, so a re-enable adds no second toggle per click.
        /// </summary>
        private void OnEnable()
        {
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            if (_pauseMenu == null)
            {
                _pauseMenu = FindObjectOfType<PauseMenu>();
            }

            _button.onClick.RemoveListener(Pause);
            _button.onClick.AddListener(Pause);
        }

        void Pause()
        {
            // One button toggles pause and resume.
            if (PauseMenu.Paused)
            {
                _pauseMenu.Resume();
            }
            else
            {
                _pauseMenu.Pause();
            }
        }
    }
}
