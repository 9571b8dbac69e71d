// Stand-in for DOTween (DG.Tweening.Core): TweenerCore, the tweener of one value read and written through a getter and setter.
using System;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Tweens a value of type T1 (read by the getter, written by the setter) from its start to
    /// its end value. The start is read when the tween first runs, unless From gave one.
    /// </summary>
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        /// <summary>
        /// The public DOTween TweenerCore exposes getter, setter, startValue, endValue, changeValue
        /// and plugOptions as public fields that can be changed. Here the first five are internal,
        /// and getter and setter are also readonly, and there is no plugOptions field, so
        /// TPlugOptions goes unused. Code outside this assembly cannot read or set these values.
        /// </summary>
        internal readonly DOGetter<T1> getter;
        internal readonly DOSetter<T1> setter;
        internal readonly TweenMath<T1, T2> math;
        internal T2 endValue;
        internal T2 startValue;
        internal T2 changeValue;

        /// <summary>Optional: turns the (start, end) pair into the end actually used (shortest rotation).</summary>
        internal Func<T2, T2, T2> adjustEnd;

        private bool hasFrom;
        private T2 fromValue;
        private bool fromRelative;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenMath<T1, T2> math)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.math = math;
            TweenManager.Add(this);
        }

        /// <summary>
        /// Makes the tween run from fromValue (or, relative, from end + fromValue) to its end value.
        /// With setImmediately the target takes the from value now rather than on the first frame.
        /// </summary>
        public TweenerCore<T1, T2, TPlugOptions> From(T2 fromValue, bool setImmediately = true, bool isRelative = false)
        {
            hasFrom = true;
            this.fromValue = fromValue;
            fromRelative = isRelative;
            if (setImmediately && !started)
                setter(math.Evaluate(FromStart(), endValue, 0f));
            return this;
        }

        private T2 FromStart()
        {
            return fromRelative ? math.Add(endValue, fromValue) : fromValue;
        }

        internal override void Startup()
        {
            startValue = hasFrom ? FromStart() : math.Read(getter());
            if (isRelative && !hasFrom)
                endValue = math.Add(startValue, endValue);
            if (adjustEnd != null)
                endValue = adjustEnd(startValue, endValue);
            changeValue = math.Sub(endValue, startValue);
        }

        internal override void Evaluate(int loop, float t)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                t = 1f - t;
            float e = Easing.Evaluate(ease, easeCurve, t);
            T2 from = startValue;
            T2 to = endValue;
            if (loopType == LoopType.Incremental && loop > 0)
            {
                T2 offset = math.Scale(changeValue, loop);
                from = math.Add(from, offset);
                to = math.Add(to, offset);
            }
            setter(math.Evaluate(from, to, e));
        }
    }

    /// <summary>Arithmetic that a TweenerCore needs on its value type.</summary>
    internal abstract class TweenMath<T1, T2>
    {
        public abstract T2 Read(T1 value);
        public abstract T1 Evaluate(T2 from, T2 to, float e);
        public abstract T2 Add(T2 a, T2 b);
        public abstract T2 Sub(T2 a, T2 b);
        public abstract T2 Scale(T2 a, float k);
    }

    internal sealed class FloatMath : TweenMath<float, float>
    {
        public static readonly FloatMath Instance = new FloatMath();
        public override float Read(float value) { return value; }
        public override float Evaluate(float from, float to, float e) { return from + (to - from) * e; }
        public override float Add(float a, float b) { return a + b; }
        public override float Sub(float a, float b) { return a - b; }
        public override float Scale(float a, float k) { return a * k; }
    }

    internal sealed class IntMath : TweenMath<int, int>
    {
        public static readonly IntMath Instance = new IntMath();
        public override int Read(int value) { return value; }
        public override int Evaluate(int from, int to, float e) { return (int)Math.Round(from + (to - from) * (double)e); }
        public override int Add(int a, int b) { return a + b; }
        public override int Sub(int a, int b) { return a - b; }
        public override int Scale(int a, float k) { return (int)Math.Round(a * (double)k); }
    }

    internal sealed class Vector2Math : TweenMath<Vector2, Vector2>
    {
        public static readonly Vector2Math Instance = new Vector2Math();
        public override Vector2 Read(Vector2 value) { return value; }
        public override Vector2 Evaluate(Vector2 from, Vector2 to, float e)
        {
            return new Vector2(from.x + (to.x - from.x) * e, from.y + (to.y - from.y) * e);
        }
        public override Vector2 Add(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public override Vector2 Sub(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public override Vector2 Scale(Vector2 a, float k) { return new Vector2(a.x * k, a.y * k); }
    }

    internal class Vector3Math : TweenMath<Vector3, Vector3>
    {
        public static readonly Vector3Math Instance = new Vector3Math();
        public override Vector3 Read(Vector3 value) { return value; }
        public override Vector3 Evaluate(Vector3 from, Vector3 to, float e)
        {
            return new Vector3(from.x + (to.x - from.x) * e, from.y + (to.y - from.y) * e, from.z + (to.z - from.z) * e);
        }
        public override Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public override Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public override Vector3 Scale(Vector3 a, float k) { return new Vector3(a.x * k, a.y * k, a.z * k); }
    }

    /// <summary>A position that follows a shape around its start (shake, punch, jump) instead of a straight line.</summary>
    internal sealed class Vector3PathMath : Vector3Math
    {
        private readonly Func<Vector3, Vector3, float, Vector3> path;
        public Vector3PathMath(Func<Vector3, Vector3, float, Vector3> path) { this.path = path; }
        public override Vector3 Evaluate(Vector3 from, Vector3 to, float e) { return path(from, to, e); }
    }

    internal sealed class ColorMath : TweenMath<Color, Color>
    {
        public static readonly ColorMath Instance = new ColorMath();
        public override Color Read(Color value) { return value; }
        public override Color Evaluate(Color from, Color to, float e)
        {
            return new Color(from.r + (to.r - from.r) * e, from.g + (to.g - from.g) * e, from.b + (to.b - from.b) * e, from.a + (to.a - from.a) * e);
        }
        public override Color Add(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        public override Color Sub(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
        public override Color Scale(Color a, float k) { return new Color(a.r * k, a.g * k, a.b * k, a.a * k); }
    }
}
