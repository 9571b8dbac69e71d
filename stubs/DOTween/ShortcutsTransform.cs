// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on Transform (move, scale, rotate, jump, punch, shake) and DOKill on any component.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenFactory.OfVector3(target, () => target.position, v => target.position = v, endValue, duration);
        }

        /// <summary>Moves only the world x; the other axes stay free for other tweens.</summary>
        public static TweenerCore<float, float, NoOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenFactory.OfFloat(target, () => target.position.x, x =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(x, p.y, p.z);
            }, endValue, duration);
        }

        /// <summary>Moves only the world y; the other axes stay free for other tweens.</summary>
        public static TweenerCore<float, float, NoOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenFactory.OfFloat(target, () => target.position.y, y =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, y, p.z);
            }, endValue, duration);
        }

        public static TweenerCore<float, float, NoOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenFactory.OfFloat(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, y, p.z);
            }, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenFactory.OfVector3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        /// <summary>Scales uniformly to endValue on every axis.</summary>
        public static TweenerCore<Vector3, Vector3, NoOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// Turns the world rotation to the end euler angles: by the shortest way (Fast), or through
        /// the whole difference (FastBeyond360), so -360 on z is a full turn.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, NoOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = TweenFactory.OfVector3(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
            if (mode == RotateMode.Fast)
            {
                t.adjustEnd = (start, end) => new Vector3(
                    start.x + DeltaAngle(start.x, end.x),
                    start.y + DeltaAngle(start.y, end.y),
                    start.z + DeltaAngle(start.z, end.z));
            }
            return t;
        }

        private static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>
        /// Moves in a straight line to endValue while hopping numJumps times, each up to jumpPower
        /// above the line.
        /// </summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = Math.Max(1, numJumps);
            return TweenFactory.OnPath(target, () => target.position, v => target.position = v, endValue, duration, (start, end, e) =>
            {
                float hop = jumpPower * Math.Abs((float)Math.Sin(Math.PI * jumps * e));
                return new Vector3(start.x + (end.x - start.x) * e, start.y + (end.y - start.y) * e + hop, start.z + (end.z - start.z) * e);
            });
        }

        /// <summary>
        /// Knocks the local position by 'punch' and swings back and forth around the start
        /// ('vibrato' half-swings, the backward ones scaled by elasticity), dying out at the start.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int swings = Math.Max(1, vibrato);
            return TweenFactory.OnPath(target, () => target.localPosition, v => target.localPosition = v, target.localPosition, duration, (start, end, e) =>
            {
                float s = (float)Math.Sin(Math.PI * swings * e);
                if (s < 0f)
                    s *= elasticity;
                s *= 1f - e;
                return new Vector3(start.x + punch.x * s, start.y + punch.y * s, start.z + punch.z * s);
            });
        }

        /// <summary>Shakes the local position around its start by up to strength on each axis; ends at the start.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return TweenFactory.Shake(target, () => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, randomness, fadeOut);
        }
    }
}
