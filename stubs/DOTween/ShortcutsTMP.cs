// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on TextMeshPro text (fade, colour, counter).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsTMPText
    {
        /// <summary>Tweens only the alpha of the text's colour.</summary>
        public static TweenerCore<float, float, NoOptions> DOFade(this TMP_Text target, float endValue, float duration)
        {
            return TweenFactory.OfFloat(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        public static TweenerCore<Color, Color, NoOptions> DOColor(this TMP_Text target, Color endValue, float duration)
        {
            return TweenFactory.OfColor(target, () => target.color, c => target.color = c, endValue, duration);
        }

        /// <summary>Counts the shown number from fromValue to endValue, writing it as the text each frame.</summary>
        public static TweenerCore<int, int, NoOptions> DOCounter(this TMP_Text target, int fromValue, int endValue, float duration)
        {
            int current = fromValue;
            var t = TweenFactory.OfInt(target, () => current, v =>
            {
                current = v;
                target.text = v.ToString();
            }, endValue, duration);
            t.From(fromValue);
            return t;
        }
    }
}
