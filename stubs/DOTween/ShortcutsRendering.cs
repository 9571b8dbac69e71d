// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on rendering targets (SpriteRenderer, Material, Camera).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsRendering
    {
        /// <summary>Tweens only the alpha of the sprite's colour.</summary>
        public static TweenerCore<float, float, NoOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return TweenFactory.OfFloat(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        /// <summary>Tweens only the alpha of the material's colour.</summary>
        public static TweenerCore<float, float, NoOptions> DOFade(this Material target, float endValue, float duration)
        {
            return TweenFactory.OfFloat(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        /// <summary>Kills the tweens whose target is this material; returns how many.</summary>
        public static int DOKill(this Material target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }

        /// <summary>
        /// Shakes the camera's local position in x and y by up to strength, ending where it began.
        /// The tween's target is the camera, so DOTween.TweensByTarget(camera) finds it.
        /// </summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Transform tr = target.transform;
            return TweenFactory.Shake(target, () => tr.localPosition, v => tr.localPosition = v, duration, new Vector3(strength, strength, 0f), vibrato, randomness, fadeOut);
        }
    }
}
