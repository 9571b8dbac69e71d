// Stand-in for the engine's animator (UnityEngine.Animator, RuntimeAnimatorController,
// AnimatorStateInfo, AnimatorControllerParameter): parameters set by the code are recorded; the
// controller holds placeholder clips keyed by state name, and a trigger (or a bool turned on) of a
// state's name, or Play, enters that state. The animator advances the state's clip on its own
// Update and sends the clip's events to its GameObject as the time passes them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public partial class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    /// <summary>
    /// The host builds controllers: its parameters, and its states, each a clip under a state name
    /// (the first one added is the entry state), optionally followed by another state when a
    /// clip that does not loop ends.
    /// </summary>
    public partial class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public AnimationClip clip;
            public string next;
        }

        private readonly List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();
        internal readonly List<State> states = new List<State>();

        internal AnimatorControllerParameter[] parameters
        {
            get { return _parameters.ToArray(); }
        }

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            _parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        public void AddState(string name, AnimationClip clip, string next = null)
        {
            states.Add(new State { name = name, clip = clip, next = next });
        }

        internal State Find(int nameHash)
        {
            return states.Find(s => Animator.StringToHash(s.name) == nameHash);
        }
    }

    public partial struct AnimatorStateInfo
    {
        private readonly string _name;
        private readonly float _length;
        private readonly float _normalizedTime;

        internal AnimatorStateInfo(string name, float length, float normalizedTime)
        {
            _name = name;
            _length = length;
            _normalizedTime = normalizedTime;
        }

        /// <summary>Seconds of the state's clip.</summary>
        public float length
        {
            get { return _length; }
        }

        /// <summary>Played time over length: 1 at the end of the first play, past it as play goes on.</summary>
        public float normalizedTime
        {
            get { return _normalizedTime; }
        }

        /// <summary>The state's name, bare or after its layer ("Base Layer.Name").</summary>
        public bool IsName(string name)
        {
            return _name != null && (name == _name || name == "Base Layer." + _name);
        }
    }

    public partial class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController _controller;
        public float speed = 1f;

        [NonSerialized] private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [NonSerialized] private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        [NonSerialized] private readonly HashSet<int> _triggers = new HashSet<int>();
        [NonSerialized] private RuntimeAnimatorController.State _state;
        [NonSerialized] private float _time;
        [NonSerialized] private int _entries;

        /// <summary>A fixed hash of the name (the same in every run).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set
            {
                _controller = value;
                _state = null;
                EnterEntryState();
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return _controller != null ? _controller.parameters : new AnimatorControllerParameter[0]; }
        }

        /// <summary>The name of the state being played (null before any).</summary>
        public string CurrentStateName
        {
            get { return _state?.name; }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            if (!TryEnter(id)) _triggers.Add(id);
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value)
        {
            bool was = _bools.TryGetValue(id, out bool old) && old;
            _bools[id] = value;
            if (value && !was) TryEnter(id);
        }

        /// <summary>A bool's value, or for a trigger whether it is set and not yet used.</summary>
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => (_bools.TryGetValue(id, out bool v) && v) || _triggers.Contains(id);

        public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => _ints.TryGetValue(id, out int v) ? v : 0;

        /// <summary>States change at once here: there are no transitions to be in.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (_state == null) return new AnimatorStateInfo();
            float length = _state.clip != null ? _state.clip.length : 0f;
            float normalized = length > 0f ? _time / length : 1f;
            return new AnimatorStateInfo(_state.name, length, normalized);
        }

        private bool TryEnter(int id)
        {
            RuntimeAnimatorController.State state = _controller?.Find(id);
            if (state == null) return false;
            Enter(state);
            return true;
        }

        private void Enter(RuntimeAnimatorController.State state)
        {
            _state = state;
            _time = 0f;
            _entries++;
        }

        private void EnterEntryState()
        {
            if (_state == null && _controller != null && _controller.states.Count > 0) Enter(_controller.states[0]);
        }

        private void OnEnable()
        {
            // As the engine does by default, an animator starts over from the entry state when enabled.
            _state = null;
            EnterEntryState();
        }

        private void Update()
        {
            if (_state == null || _state.clip == null || speed <= 0f) return;
            RuntimeAnimatorController.State state = _state;
            int entry = _entries;
            float from = _time;
            _time += Time.deltaTime * speed;
            state.clip.SendEvents(gameObject, from, _time, () => _entries == entry && isActiveAndEnabled);
            if (_entries != entry || state.clip.isLooping || state.next == null || _time < state.clip.length) return;
            RuntimeAnimatorController.State next = _controller?.Find(StringToHash(state.next));
            if (next != null) Enter(next);
        }
    }
}
