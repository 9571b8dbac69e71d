using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace E
{
    /// <summary>
    /// A notice over the menu: Notify shows the window with a message and gives its OK button the
    /// focus; OK hides it. The component stays on an active object so FindObjectOfType finds it,
    /// and only its window is shown or hidden.
    /// </summary>
    public class ModalPanel : MonoBehaviour
    {
        [SerializeField] GameObject _window;
        [SerializeField] TextMeshProUGUI _messageText;
        [SerializeField] Button _okButton;

        private bool _notified;

        private void Awake()
        {
            if (_okButton != null)
            {
                _okButton.onClick.AddListener(Close);
            }
            // A notice given before this object woke up stays shown.
            if (!_notified && _window != null)
            {
                _window.SetActive(false);
            }
        }

        public void Notify(string message)
        {
            _notified = true;
            if (_messageText != null)
            {
                _messageText.text = message ?? string.Empty;
            }
            if (_window != null)
            {
                _window.SetActive(true);
            }
            if (_okButton != null && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(_okButton.gameObject);
            }
        }

        public void Close()
        {
            _notified = false;
            if (_window != null)
            {
                _window.SetActive(false);
            }
        }
    }
}
