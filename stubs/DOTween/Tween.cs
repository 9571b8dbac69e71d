// Stand-in for DOTween (DG.Tweening): Tween, the base of tweeners and sequences, with its time, loops, play state and kill.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween's clock: Goto(position) moves it to a time along all its loops and lets the subclass
    /// apply that loop and fraction. Top-level tweens are advanced by the frame loop (TweenManager);
    /// tweens inside a sequence are moved by the sequence.
    /// </summary>
    public abstract class Tween
    {
        /// <summary>Called once the tween reaches its end (not when it is killed without completing).</summary>
        public TweenCallback onComplete;

        /// <summary>False once the tween is killed (or completed with auto-kill on).</summary>
        public bool active { get; internal set; }

        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        /// <summary>Set by SetEase(AnimationCurve): replaces the ease.</summary>
        internal Func<float, float> easeCurve;
        internal bool autoKill = true;
        internal bool isRelative;
        internal bool unscaled;
        internal bool playing = true;
        internal bool isComplete;
        internal Sequence parent;

        internal bool started;
        internal float elapsed;
        internal int currentLoop;

        private const float EndTolerance = 1e-4f;

        internal bool Infinite { get { return loops < 0; } }

        internal float FullDuration
        {
            get
            {
                if (Infinite) return float.PositiveInfinity;
                return duration <= 0f ? 0f : duration * loops;
            }
        }

        /// <summary>Runs once, on the first move of the clock: captures start values.</summary>
        internal abstract void Startup();

        /// <summary>Applies the tween at fraction t (0..1) of loop number 'loop'.</summary>
        internal abstract void Evaluate(int loop, float t);

        /// <summary>Called when the clock passes into a new loop.</summary>
        internal virtual void OnLoopStart(int loop) { }

        /// <summary>Called after Restart or Rewind has put the clock back to zero.</summary>
        internal virtual void OnRewound() { }

        internal virtual bool TargetDestroyed()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return o is not null && o == null;
        }

        internal void Goto(float position)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            float full = FullDuration;
            if (position > full) position = full;
            if (position < 0f) position = 0f;

            int loop;
            float t;
            if (duration <= 0f)
            {
                loop = 0;
                t = 1f;
            }
            else if (!Infinite && position >= full)
            {
                loop = loops - 1;
                t = 1f;
            }
            else
            {
                loop = (int)(position / duration);
                t = position / duration - loop;
            }

            if (loop < currentLoop)
                currentLoop = loop;
            while (currentLoop < loop)
            {
                Evaluate(currentLoop, 1f);
                currentLoop++;
                OnLoopStart(currentLoop);
            }
            Evaluate(loop, t);
            elapsed = position;
        }

        /// <summary>One frame of a top-level tween.</summary>
        internal void Advance(float dt)
        {
            float next = elapsed + dt;
            // Frame times summed in floats fall a hair short of round durations (50 x 0.02 < 1).
            if (!Infinite && next >= FullDuration - EndTolerance)
                next = FullDuration;
            Goto(next);
            if (!Infinite && elapsed >= FullDuration)
                Finish();
        }

        private void Finish()
        {
            playing = false;
            isComplete = true;
            // Removed before the callback, so the callback no longer finds this tween on its target.
            if (autoKill)
                TweenManager.Remove(this);
            if (onComplete != null)
                onComplete();
        }

        /// <summary>Stops the tween for good; with complete, it first jumps to its end and calls onComplete.</summary>
        internal void KillTween(bool complete)
        {
            if (!active || parent != null)
                return;
            if (complete && !Infinite && !isComplete)
            {
                Goto(FullDuration);
                playing = false;
                isComplete = true;
                TweenManager.Remove(this);
                if (onComplete != null)
                    onComplete();
                return;
            }
            TweenManager.Remove(this);
        }

        public bool IsPlaying()
        {
            return active && playing && !isComplete;
        }

        /// <summary>Back to the start values and playing again.</summary>
        public void Restart(bool includeDelay = true)
        {
            if (!active || parent != null)
                return;
            Goto(0f);
            OnRewound();
            isComplete = false;
            playing = true;
        }

        /// <summary>Back to the start values, paused.</summary>
        public void Rewind(bool includeDelay = true)
        {
            if (!active || parent != null)
                return;
            Goto(0f);
            OnRewound();
            isComplete = false;
            playing = false;
        }
    }

    /// <summary>A tween of one value.</summary>
    public abstract class Tweener : Tween
    {
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween (see Tween.KillTween); a tween that was never made (null) is left alone.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
                t.KillTween(complete);
        }
    }
}
