/*
 * Clicks a Button from a Rewired action. Depending on the flags, it fires when the axis passes
 * ±0.01 in the set direction, or on button release when neither axis flag is set. An axis trigger
 * latches _waitForZero, so one push fires once. The latch clears after the axis magnitude drops
 * below 0.01. When UIControlsSelf raises OnClosePressed, this object selects itself if it is
 * active in the hierarchy.
 */
using Rewired;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.ControllerSupport
{
    public class MapButtonToInput : MonoBehaviour
    {
        [SerializeField] private bool _isAxisNegative;
        [SerializeField] private bool _isAxisPositive;
        /// <summary>
        /// When false, the button ignores input on frames where GameBlockingWindow.wasOpenThisFrame
        /// is set.
        /// </summary>
        [SerializeField] private bool _isBlockingWindow;
        [SerializeField] private string _rewiredAction = "UICancel";

        private Player _player;
        private Button _button;
        /// <summary>
        /// Set after an axis trigger. While true, Update only waits for the axis to return near
        /// zero and fires nothing.
        /// </summary>
        private bool _waitForZero;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        private void Start()
        {
            _player = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            UIControlsSelf.OnClosePressed += SelectControl;
        }

        private void OnDisable()
        {
            UIControlsSelf.OnClosePressed -= SelectControl;
        }

        private void Update()
        {
            if (_waitForZero)
            {
                // Example: the axis reaches 0.8 and fires once. Each later frame returns here
                // until the magnitude drops below 0.01, so holding the stick does not repeat the
                // click.
                if (System.Math.Abs(_player.GetAxis(_rewiredAction)) < 0.01f)
                {
                    _waitForZero = false;
                }

                return;
            }

            if (!_isBlockingWindow && GameBlockingWindow.wasOpenThisFrame)
            {
                return;
            }

            // Only the Button component's enabled flag is checked here.
            if (!_button.enabled)
            {
                return;
            }
            
            if (_isAxisNegative && _player.GetAxis(_rewiredAction) < -0.01f)
            {
                Submit();
                _waitForZero = true;
            }
            else if (_isAxisPositive && _player.GetAxis(_rewiredAction) > 0.01f)
            {
                Submit();
                _waitForZero = true;
            }
            else if (!_isAxisNegative && !_isAxisPositive && _player.GetButtonUp(_rewiredAction))
            {
                Submit();
            }
        }

        private void SelectControl()
        {
            if (gameObject.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        private void Submit()
        {
            _button.onClick.Invoke();
        }
    }
}
