// Stand-in for DOTween (DG.Tweening): the chained settings and controls of tweens (SetEase, SetLoops, SetUpdate, OnComplete, Play...).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.easeCurve = null;
            return t;
        }

        /// <summary>Plays the tween 'loops' times (-1: for ever) in the given way.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!t.started)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>With true the tween runs on unscaled time (it keeps going while Time.timeScale is 0).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        /// <summary>The end value is taken as an offset from the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (!t.started)
                t.isRelative = true;
            return t;
        }

        /// <summary>With false the tween stays alive after completing, so it can be rewound and played again.</summary>
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        /// <summary>Sets (replaces) the completion callback.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Resumes a paused or rewound tween; a completed one stays complete until rewound.</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && t.parent == null && !t.isComplete)
                t.playing = true;
            return t;
        }
    }
}
