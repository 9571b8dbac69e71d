// Stand-in for DOTween (DG.Tweening): the DOTween static entry points and the manager that runs tweens on the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>A new empty sequence, playing.</summary>
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static TweenerCore<float, float, NoOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenFactory.OfFloat(null, getter, setter, endValue, duration);
        }

        public static TweenerCore<Vector2, Vector2, NoOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenFactory.OfVector2(null, getter, setter, endValue, duration);
        }

        /// <summary>Kills every tween; with complete, each first jumps to its end and calls onComplete. Returns how many.</summary>
        public static int KillAll(bool complete = false)
        {
            Tween[] all = TweenManager.Snapshot();
            foreach (Tween t in all)
                t.Kill(complete);
            return all.Length;
        }

        /// <summary>Drops every tween without any callback.</summary>
        public static void Clear(bool destroy = false)
        {
            TweenManager.Clear();
        }

        /// <summary>The live tweens whose target is the given object, or null when there are none.</summary>
        public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
        {
            List<Tween> found = null;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (!ReferenceEquals(t.target, target) || (playingOnly && !t.IsPlaying()))
                    continue;
                if (found == null)
                    found = new List<Tween>();
                found.Add(t);
            }
            return found;
        }
    }

    /// <summary>
    /// The top-level tweens. Each frame (EngineLoop.TweenStep) every playing tween advances by the
    /// scaled frame time, or the unscaled one after SetUpdate(true); a tween whose target has been
    /// destroyed is killed instead. EngineLoop.ResetAll drops them all.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        /// <summary>Randomness of shakes; reseeded on reset so runs repeat.</summary>
        internal static System.Random random = new System.Random(1);

        internal static void Add(Tween t)
        {
            Hook();
            t.active = true;
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            t.active = false;
            tweens.Remove(t);
        }

        internal static Tween[] Snapshot()
        {
            return tweens.ToArray();
        }

        /// <summary>Kills the top-level tweens on the given target; returns how many.</summary>
        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && ReferenceEquals(t.target, target))
                {
                    t.Kill(complete);
                    n++;
                }
            }
            return n;
        }

        internal static void Clear()
        {
            foreach (Tween t in tweens)
                t.active = false;
            tweens.Clear();
        }

        private static void Hook()
        {
            // Removing first keeps exactly one subscription however often this runs.
            EngineLoop.TweenStep -= Step;
            EngineLoop.TweenStep += Step;
            EngineLoop.ResetAll -= Reset;
            EngineLoop.ResetAll += Reset;
        }

        private static void Reset()
        {
            Clear();
            random = new System.Random(1);
        }

        private static void Step(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active)
                    continue;
                if (t.TargetDestroyed())
                {
                    Remove(t);
                    continue;
                }
                if (!t.playing || t.isComplete)
                    continue;
                t.Advance(t.unscaled ? unscaledDeltaTime : deltaTime);
            }
        }
    }
}

namespace DG.Tweening
{
    /// <summary>Builds the value tweeners behind the shortcut extension methods.</summary>
    internal static class TweenFactory
    {
        internal static TweenerCore<float, float, NoOptions> OfFloat(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, NoOptions>(target, getter, setter, endValue, duration, FloatMath.Instance);
        }

        internal static TweenerCore<int, int, NoOptions> OfInt(object target, DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int, int, NoOptions>(target, getter, setter, endValue, duration, IntMath.Instance);
        }

        internal static TweenerCore<Vector2, Vector2, NoOptions> OfVector2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, NoOptions>(target, getter, setter, endValue, duration, Vector2Math.Instance);
        }

        internal static TweenerCore<Vector3, Vector3, NoOptions> OfVector3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, NoOptions>(target, getter, setter, endValue, duration, Vector3Math.Instance);
        }

        internal static TweenerCore<Color, Color, NoOptions> OfColor(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, NoOptions>(target, getter, setter, endValue, duration, ColorMath.Instance);
        }

        /// <summary>A position that leaves its start along 'path' (start, end, eased time) and is not eased further.</summary>
        internal static Tweener OnPath(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, Vector3, float, Vector3> path)
        {
            var t = new TweenerCore<Vector3, Vector3, NoOptions>(target, getter, setter, endValue, duration, new Vector3PathMath(path));
            t.ease = Ease.Linear;
            return t;
        }

        /// <summary>
        /// A shake around the start position: about vibrato turns a second, each to a random point
        /// in roughly the opposite direction (within 'randomness' degrees) scaled by strength,
        /// shrinking to nothing by the end when fadeOut is set; it ends back at the start.
        /// </summary>
        internal static Tweener Shake(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int segments = Math.Max(2, (int)Math.Round(vibrato * duration));
            var offsets = new Vector3[segments + 1];
            double angle = TweenManager.random.NextDouble() * 360.0;
            for (int k = 1; k < segments; k++)
            {
                if (k > 1)
                    angle += 180.0 + (TweenManager.random.NextDouble() * 2.0 - 1.0) * randomness;
                float amp = fadeOut ? 1f - (float)k / segments : 1f;
                double rad = angle * Math.PI / 180.0;
                offsets[k] = new Vector3((float)Math.Cos(rad) * strength.x * amp, (float)Math.Sin(rad) * strength.y * amp, 0f);
            }
            offsets[0] = new Vector3(0f, 0f, 0f);
            offsets[segments] = new Vector3(0f, 0f, 0f);
            return OnPath(target, getter, setter, getter(), duration, (start, end, e) =>
            {
                float s = Math.Clamp(e, 0f, 1f) * segments;
                int k = Math.Min((int)s, segments - 1);
                float f = s - k;
                Vector3 a = offsets[k];
                Vector3 b = offsets[k + 1];
                return new Vector3(start.x + a.x + (b.x - a.x) * f, start.y + a.y + (b.y - a.y) * f, start.z + a.z + (b.z - a.z) * f);
            });
        }
    }
}
