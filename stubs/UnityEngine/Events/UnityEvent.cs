// Stand-in for the engine's UnityEvent (UnityEngine.Events): listeners added at run time, and the
// persistent calls that a scene wires (a target object, a public method name, an optional fixed argument).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>One call wired in a scene: the method is looked up by name on the target when invoked.</summary>
    [Serializable]
    public class PersistentCall
    {
        /// <summary>
        /// No call state is kept, so each wired call runs whenever the event is raised, where Unity
        /// skips a call that is set to Off.
        /// </summary>
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public Object objectArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> m_Calls = new List<Delegate>();

        private List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());

        /// <summary>What a scene file holds: a call of <paramref name="methodName"/> on the target when the event
        /// is raised, with the event's own argument (if the method takes one).</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = PersistentListenerMode.EventDefined });
        }

        /// <summary>A persistent call with a fixed argument (int, float, string, bool or an Object).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            PersistentCall call = new PersistentCall { target = target, methodName = methodName };
            switch (argument)
            {
                case int i: call.mode = PersistentListenerMode.Int; call.intArgument = i; break;
                case float f: call.mode = PersistentListenerMode.Float; call.floatArgument = f; break;
                case string s: call.mode = PersistentListenerMode.String; call.stringArgument = s; break;
                case bool b: call.mode = PersistentListenerMode.Bool; call.boolArgument = b; break;
                default: call.mode = PersistentListenerMode.Object; call.objectArgument = argument as Object; break;
            }
            m_PersistentCalls.Add(call);
        }

        protected void AddCall(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null) return;
            Calls.RemoveAll(d => d.Target == call.Target && d.Method == call.Method);
        }

        public void RemoveAllListeners() => Calls.Clear();

        /// <summary>Persistent calls first, then the run-time listeners, from a snapshot taken before any runs.
        /// A call whose target object was destroyed is skipped.</summary>
        protected void InvokeAll(object[] args)
        {
            List<PersistentCall> persistent = new List<PersistentCall>(m_PersistentCalls);
            List<Delegate> calls = new List<Delegate>(Calls);
            foreach (PersistentCall call in persistent)
                InvokePersistent(call, args);
            foreach (Delegate call in calls)
            {
                if (call.Target is Object unityTarget && unityTarget == null) continue;
                Rethrowing(() => call.DynamicInvoke(args));
            }
        }

        private static void InvokePersistent(PersistentCall call, object[] args)
        {
            if (call.target == null || string.IsNullOrEmpty(call.methodName)) return;
            object[] callArgs;
            switch (call.mode)
            {
                case PersistentListenerMode.Void: callArgs = new object[0]; break;
                case PersistentListenerMode.Int: callArgs = new object[] { call.intArgument }; break;
                case PersistentListenerMode.Float: callArgs = new object[] { call.floatArgument }; break;
                case PersistentListenerMode.String: callArgs = new object[] { call.stringArgument }; break;
                case PersistentListenerMode.Bool: callArgs = new object[] { call.boolArgument }; break;
                case PersistentListenerMode.Object: callArgs = new object[] { call.objectArgument }; break;
                default: callArgs = args; break;
            }
            MethodInfo method = FindMethod(call.target.GetType(), call.methodName, callArgs);
            // Falling back to a parameterless method for an event-defined call is this stub's own;
            // Unity looks only for a method that takes the event's argument types.
            if (method == null && call.mode == PersistentListenerMode.EventDefined)
            {
                callArgs = new object[0];
                method = FindMethod(call.target.GetType(), call.methodName, callArgs);
            }
            // A method that is not found throws here, and the calls after it do not run; Unity
            // drops such a call and invokes the rest.
            if (method == null)
                throw new MissingMethodException(call.target.GetType().Name, call.methodName);
            Rethrowing(() => method.Invoke(call.target, callArgs));
        }

        /// <summary>Lets a listener's own exception through rather than the reflection wrapper.</summary>
        private static void Rethrowing(Func<object> invoke)
        {
            try
            {
                invoke();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// Only public instance methods are matched, by name, parameter count and assignable
        /// argument types, and a null argument fits any parameter; Unity's lookup also takes
        /// non-public methods.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != name) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                bool fits = true;
                for (int i = 0; i < ps.Length; i++)
                    if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) fits = false;
                if (fits) return m;
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
}
