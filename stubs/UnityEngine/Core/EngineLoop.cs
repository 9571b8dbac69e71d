// Stand-in for the engine's player loop: the host calls Step once a frame. A frame runs Start for new
// behaviours, fixed updates and physics, Update, Invoke and coroutines, tweens, LateUpdate, the
// end-of-frame coroutines and destroys, then a pending scene load. Nothing runs on wall-clock time.
using System;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The unscaled length of one frame, in seconds.</summary>
        public const float FrameTime = 0.02f;

        /// <summary>After the FixedUpdate messages of each fixed step (physics).</summary>
        public static event Action<float> FixedStep;
        /// <summary>After the coroutines, before LateUpdate: (scaled, unscaled) frame time (tweens).</summary>
        public static event Action<float, float> TweenStep;
        /// <summary>Raised by Reset: the stand-ins and the host clear their static state.</summary>
        public static event Action ResetAll;

        private static readonly List<Behaviour> _pendingStart = new List<Behaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<(float at, Action action)> _scheduled = new List<(float, Action)>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static float _fixedAccumulator;

        private class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
        }

        /// <summary>Runs frames until the given (scaled, unless unscaled is set) seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            // realtimeSinceStartup advances by the fixed 0.02 per frame in this stub, unlike
            // Unity, where it follows the real clock, so WaitForSecondsRealtime counts frames
            // here.
            Time.realtimeSinceStartup += FrameTime;
            float dt = FrameTime * Time.timeScale;

            RunPendingStarts();

            _fixedAccumulator += dt;
            // No cap like Unity's Time.maximumDeltaTime limits the fixed steps: at timeScale 10
            // and fixedDeltaTime 0.02, dt is 0.2 and each frame runs ten FixedUpdate steps.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                FixedStep?.Invoke(Time.fixedDeltaTime);
            }

            Time.deltaTime = dt;
            Time.time += dt;
            Time.timeSinceLevelLoad += dt;

            SendToAll("Update");
            RunInvokes();
            RunCoroutines(false);
            TweenStep?.Invoke(dt, FrameTime);
            SendToAll("LateUpdate");
            RunCoroutines(true);
            FlushDestroys();
            HostInput.EndFrame();
            SceneManager.ProcessPending();
        }

        private static void SendToAll(string message)
        {
            foreach (GameObject go in GameObject.AllLive())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.ComponentsSnapshot())
                    if (c is Behaviour b && b.started && b.enabled && !b.destroyed && go.activeInHierarchy)
                        Messages.Call(b, message);
            }
        }

        internal static void PendingStart(Behaviour b)
        {
            if (!_pendingStart.Contains(b)) _pendingStart.Add(b);
        }

        private static void RunPendingStarts()
        {
            while (_pendingStart.Count > 0)
            {
                Behaviour[] batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.started || b.destroyed || !b.isActiveAndEnabled || QueuedForDestroy(b)) continue;
                    b.started = true;
                    Messages.Call(b, "Start");
                }
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                // On an inactive object this logs a warning and returns null, where Unity logs an
                // error instead.
                Debug.LogWarning("Coroutine couldn't be started because " + owner.name + " is inactive");
                return null;
            }
            var co = new Coroutine(owner, routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; _coroutines.Remove(co); } }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in _coroutines.ToArray())
                if (co.owner == owner && co.routine == routine) StopCoroutine(co);
        }

        internal static void StopCoroutinesOf(MonoBehaviour owner)
        {
            foreach (Coroutine co in _coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner)) StopCoroutine(co);
        }

        internal static void StopCoroutinesOf(GameObject go)
        {
            foreach (Coroutine co in _coroutines.ToArray())
                if (ReferenceEquals(co.owner.gameObject, go)) StopCoroutine(co);
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { StopCoroutine(co); return; }
                    continue;
                }
                object y = top.Current;
                co.waitingOn = y;
                switch (y)
                {
                    case WaitForSeconds w: co.resumeAt = Time.time + w.seconds; return;
                    case CustomYieldInstruction _: return;
                    case IEnumerator nested: co.stack.Push(nested); co.waitingOn = null; continue;
                    // WaitForFixedUpdate falls to this default and resumes like yield null, on the
                    // next frame after Update, unlike Unity, which resumes it after the next
                    // FixedUpdate.
                    default: co.resumeAt = Time.frameCount; return;
                }
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (w)
            {
                case null: return co.resumeAt < Time.frameCount;
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction c: return !c.keepWaiting;
                default: return co.resumeAt < Time.frameCount;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        // ---- Invoke, scheduled actions, destroys ----

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            _invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + delay, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            _invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            _invokes.Exists(i => ReferenceEquals(i.owner, owner) && i.method == method);

        internal static void Schedule(float at, Action action) => _scheduled.Add((at, action));

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in _invokes.ToArray())
            {
                if (entry.owner.destroyed) { _invokes.Remove(entry); continue; }
                if (Time.time < entry.at || !_invokes.Contains(entry)) continue;
                if (entry.repeat > 0) entry.at += entry.repeat;
                else _invokes.Remove(entry);
                Messages.Call(entry.owner, entry.method);
            }
            foreach ((float at, Action action) item in _scheduled.ToArray())
                if (Time.time >= item.at) { _scheduled.Remove(item); item.action(); }
        }

        internal static void QueueDestroy(Object obj) { if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj); }

        // An object destroyed before its first frame (a duplicate singleton destroying itself in
        // Awake) never gets Start.
        private static bool QueuedForDestroy(Behaviour b)
        {
            if (_destroyQueue.Contains(b)) return true;
            for (Transform t = b.transform; t != null; t = t.parent)
                if (_destroyQueue.Contains(t.gameObject)) return true;
            return false;
        }

        internal static void FlushDestroys()
        {
            while (_destroyQueue.Count > 0)
            {
                Object[] batch = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (Object o in batch) Object.DestroyNow(o);
            }
        }

        /// <summary>Clears every object, scene, timer and static state, as a new start of the program would.</summary>
        public static void Reset()
        {
            _pendingStart.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _scheduled.Clear();
            _invokes.Clear();
            _fixedAccumulator = 0;
            GameObject.ResetAll();
            ScriptableObject.Live.Clear();
            SceneManager.Reset();
            Time.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            HostInput.Clear();
            Debug.Errors.Clear();
            ResetAll?.Invoke();
        }
    }

    /// <summary>The input state that the host's typed commands set (actions and keys by name, the pointer).</summary>
    public static class HostInput
    {
        public static readonly HashSet<string> Held = new HashSet<string>();
        public static readonly HashSet<string> Pressed = new HashSet<string>();
        public static readonly HashSet<string> Released = new HashSet<string>();
        public static Vector2 Pointer;
        public static bool PointerDown;
        public static bool PointerHeld;
        public static bool PointerUp;

        public static void Press(string name) { if (Held.Add(name)) Pressed.Add(name); }
        public static void Release(string name) { if (Held.Remove(name)) Released.Add(name); }

        internal static void EndFrame()
        {
            Pressed.Clear();
            Released.Clear();
            PointerDown = false;
            PointerUp = false;
        }

        internal static void Clear()
        {
            Held.Clear();
            EndFrame();
            PointerHeld = false;
            Pointer = Vector2.zero;
        }
    }
}
