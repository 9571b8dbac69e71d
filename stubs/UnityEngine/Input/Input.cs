// Stand-in for the engine's Input and KeyCode (UnityEngine): keys and the mouse read from the state
// that the host's commands set (UnityEngine.HostInput).
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2,
    }

    public static class Input
    {
        /// <summary>Held in the stand-in only: the engine lets several touches through when true.</summary>
        public static bool multiTouchEnabled = true;

        /// <summary>The host's pointer. The stand-in's screen coordinates are world units, so the camera's
        /// ScreenToWorldPoint gives the same x and y back.</summary>
        public static Vector3 mousePosition => new Vector3(HostInput.Pointer.x, HostInput.Pointer.y, 0f);

        /// <summary>Button 0 is the host's pointer; the other buttons are never pressed.</summary>
        public static bool GetMouseButton(int button) => button == 0 && HostInput.PointerHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && HostInput.PointerDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && HostInput.PointerUp;

        /// <summary>A key is the host's input name equal to the KeyCode's name (e.g. "F5", "N").</summary>
        public static bool GetKey(KeyCode key) => key == KeyCode.Mouse0 ? HostInput.PointerHeld : HostInput.Held.Contains(key.ToString());
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Mouse0 ? HostInput.PointerDown : HostInput.Pressed.Contains(key.ToString());

        static Input()
        {
            EngineLoop.ResetAll += () => multiTouchEnabled = true;
        }
    }
}
