using System;
using Rewired;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Which kind of input the player is using, and the click-to-aim setting: with it on, a
    /// pointer click only aims and a separate confirm fires.
    /// </summary>
    public static class ControllerInputManager
    {
        private const string CLICK_TO_AIM_PREF = "ClickToAim";

        /// <summary>
        /// Raised when primaryInputType changes to another value.
        /// </summary>
        public static event Action OnInputTypeChanged;

        private static InputType _primaryInputType = Application.isConsolePlatform ? InputType.Controller : InputType.Mouse;

        public static InputType primaryInputType
        {
            get => _primaryInputType;
            set
            {
                if (_primaryInputType == value) return;
                _primaryInputType = value;
                OnInputTypeChanged?.Invoke();
            }
        }

        public static bool IsPointerBased => _primaryInputType == InputType.Mouse || _primaryInputType == InputType.Touch;

        /// <summary>
        /// Follows the device used last: a UI navigation action (move, submit, cancel) makes the
        /// input the controller's, the pointer moving or pressing makes it the mouse's.
        /// </summary>
        public static void TrackLastInput(Player player)
        {
            if (player.GetButtonDown("UISubmit") || player.GetButtonDown("UICancel") ||
                player.GetAxis("UIHorizontal") != 0f || player.GetAxis("UIVertical") != 0f)
            {
                primaryInputType = InputType.Controller;
            }
            else if (player.GetAxis("MouseMove") > 0f || Input.GetMouseButtonDown(0))
            {
                primaryInputType = InputType.Mouse;
            }
        }

        /// <summary>
        /// The stored click-to-aim choice, kept across starts.
        /// </summary>
        public static bool RequireConfirmationToFireSetting
        {
            get => PlayerPrefs.GetInt(CLICK_TO_AIM_PREF, 0) != 0;
            set => PlayerPrefs.SetInt(CLICK_TO_AIM_PREF, value ? 1 : 0);
        }

        /// <summary>
        /// Only pointer input aims by clicking, so only it can need the confirm step.
        /// </summary>
        public static bool RequireConfirmationToFire => IsPointerBased && RequireConfirmationToFireSetting;
    }
}
