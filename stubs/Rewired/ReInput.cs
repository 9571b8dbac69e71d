// Stand-in for Rewired (namespace Rewired): ReInput and Player read the host's input state
// (UnityEngine.HostInput) by action name; integer action ids map to names that the host registers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        private static readonly Dictionary<int, string> _actionNames = new Dictionary<int, string>();
        private static readonly PlayerHelper _players = new PlayerHelper();

        // Input as it was during a frame, taken once a frame (before LateUpdate): GetAxisPrev and the
        // mouse-move axis read the last frame's, which is the snapshot before this frame's once it
        // is taken.
        private static HashSet<string> _held = new HashSet<string>();
        private static HashSet<string> _heldBefore = new HashSet<string>();
        private static Vector2 _pointer;
        private static Vector2 _pointerBefore;
        private static Vector2 _pointerBeforeThat;
        private static int _snapshotFrame = -1;

        private static bool TakenThisFrame => _snapshotFrame == Time.frameCount;
        internal static HashSet<string> LastHeld => TakenThisFrame ? _heldBefore : _held;
        internal static Vector2 LastPointer => TakenThisFrame ? _pointerBefore : _pointer;
        internal static Vector2 PrevPointer => TakenThisFrame ? _pointerBeforeThat : _pointerBefore;

        static ReInput()
        {
            _pointer = _pointerBefore = _pointerBeforeThat = HostInput.Pointer;
            EngineLoop.TweenStep += (dt, unscaledDt) => TakeSnapshot();
            EngineLoop.ResetAll += Reset;
        }

        public static PlayerHelper players => _players;

        /// <summary>
        /// Names an integer action id, as the input manager's action list does (the ids are the
        /// constants the game's code uses). An id never registered reads the action named by its
        /// number, e.g. "24".
        /// </summary>
        public static void RegisterAction(int id, string name) => _actionNames[id] = name;

        internal static string ActionName(int id) => _actionNames.TryGetValue(id, out string name) ? name : id.ToString();

        // Runs once a frame: what is held now becomes "previous" for the next frame.
        private static void TakeSnapshot()
        {
            _pointerBeforeThat = _pointerBefore;
            _pointerBefore = _pointer;
            _heldBefore = _held;
            _held = new HashSet<string>(HostInput.Held);
            _held.UnionWith(HostInput.Pressed);
            _pointer = HostInput.Pointer;
            _snapshotFrame = Time.frameCount;
        }

        // Players and last-frame input are state; the registered action names are configuration and stay.
        private static void Reset()
        {
            _players.Clear();
            _held = new HashSet<string>();
            _heldBefore = new HashSet<string>();
            _pointer = _pointerBefore = _pointerBeforeThat = HostInput.Pointer;
            _snapshotFrame = -1;
        }

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> _byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                if (!_byId.TryGetValue(playerId, out Player player))
                {
                    player = new Player();
                    _byId[playerId] = player;
                }
                return player;
            }

            internal void Clear() => _byId.Clear();
        }
    }

    /// <summary>
    /// One player's actions. Every player reads the same host input. A button action is down while
    /// its name is held or pressed this frame. An axis is +1 while "NAME" or "NAME+" is held and -1
    /// while "NAME-" is held; the "MouseMove" axis is how far the pointer moved since last frame.
    /// </summary>
    public class Player
    {
        private const string MouseMoveAction = "MouseMove";

        internal Player() { }

        private static bool DownNow(string action) => HostInput.Held.Contains(action) || HostInput.Pressed.Contains(action);
        private static bool DownLastFrame(string action) => ReInput.LastHeld.Contains(action);

        public bool GetButton(string actionName) => DownNow(actionName);
        public bool GetButton(int actionId) => GetButton(ReInput.ActionName(actionId));
        public bool GetButtonDown(string actionName) => HostInput.Pressed.Contains(actionName);
        public bool GetButtonDown(int actionId) => GetButtonDown(ReInput.ActionName(actionId));
        public bool GetButtonUp(string actionName) => HostInput.Released.Contains(actionName);
        public bool GetButtonUp(int actionId) => GetButtonUp(ReInput.ActionName(actionId));
        public bool GetAnyButtonDown() => HostInput.Pressed.Count > 0;

        public float GetAxis(string actionName)
        {
            if (actionName == MouseMoveAction) return (HostInput.Pointer - ReInput.LastPointer).magnitude;
            return Axis(DownNow, actionName);
        }

        public float GetAxis(int actionId) => GetAxis(ReInput.ActionName(actionId));

        public float GetAxisPrev(string actionName)
        {
            if (actionName == MouseMoveAction) return (ReInput.LastPointer - ReInput.PrevPointer).magnitude;
            return Axis(DownLastFrame, actionName);
        }

        private static float Axis(Func<string, bool> isDown, string actionName)
        {
            float value = 0f;
            if (isDown(actionName) || isDown(actionName + "+")) value += 1f;
            if (isDown(actionName + "-")) value -= 1f;
            return value;
        }
    }
}
