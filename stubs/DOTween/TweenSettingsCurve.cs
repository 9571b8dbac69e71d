// Stand-in for DOTween (DG.Tweening): SetEase with an AnimationCurve (kept apart: it needs the engine's AnimationCurve).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsCurveExtensions
    {
        /// <summary>Eases by the curve's value at the time fraction (0..1).</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve == null ? null : animCurve.Evaluate;
            return t;
        }
    }
}
