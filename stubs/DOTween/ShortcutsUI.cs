// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on UI targets (Image, CanvasGroup, RectTransform).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        /// <summary>Tweens only the alpha of the image's colour.</summary>
        public static TweenerCore<float, float, NoOptions> DOFade(this Image target, float endValue, float duration)
        {
            return TweenFactory.OfFloat(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        public static TweenerCore<Color, Color, NoOptions> DOColor(this Image target, Color endValue, float duration)
        {
            return TweenFactory.OfColor(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<float, float, NoOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenFactory.OfFloat(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        /// <summary>Tweens only the y of the anchored position.</summary>
        public static TweenerCore<float, float, NoOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            // This stub ignores snapping, unlike DOTween, which rounds the tweened values to whole
            // numbers when it is true.
            return TweenFactory.OfFloat(target, () => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                target.anchoredPosition = new Vector2(p.x, y);
            }, endValue, duration);
        }

        public static TweenerCore<Vector2, Vector2, NoOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            // Here too snapping is ignored, where DOTween would round the size to whole numbers.
            return TweenFactory.OfVector2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        }
    }
}
