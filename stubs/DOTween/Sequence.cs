// Stand-in for DOTween (DG.Tweening): Sequence, a timeline of tweens, intervals and callbacks played as one tween.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Holds tweens at start times along its own timeline. Moving the sequence's clock moves each
    /// tween whose span it crosses (in order going forward, in reverse going back) and calls the
    /// callbacks it passes going forward. The tweens inside follow the sequence's clock only.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool completed;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastPos = -1f;

        internal Sequence()
        {
            ease = Ease.Linear;
            TweenManager.Add(this);
        }

        /// <summary>Adds the tween at the end of the timeline.</summary>
        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        /// <summary>Adds the tween at the given time; it may run alongside others.</summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.parent != null || started)
                return this;
            TweenManager.Remove(t);
            t.active = true;
            t.parent = this;
            float span = t.Infinite ? 0f : t.FullDuration;
            Add(new Item { start = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + span);
            return this;
        }

        /// <summary>Adds a wait at the end of the timeline.</summary>
        public Sequence AppendInterval(float interval)
        {
            if (!started)
                duration += interval;
            return this;
        }

        /// <summary>Adds a callback at the end of the timeline.</summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            if (!started && callback != null)
                Add(new Item { start = duration, callback = callback });
            return this;
        }

        private void Add(Item item)
        {
            // Kept ordered by start time; equal starts keep the order they were added in.
            int i = items.Count;
            while (i > 0 && items[i - 1].start > item.start)
                i--;
            items.Insert(i, item);
        }

        internal override void Startup()
        {
        }

        internal override bool TargetDestroyed()
        {
            if (base.TargetDestroyed())
                return true;
            foreach (Item item in items)
                if (item.tween != null && item.tween.TargetDestroyed())
                    return true;
            return false;
        }

        internal override void OnLoopStart(int loop)
        {
            if (loopType == LoopType.Yoyo)
                return;
            // A restarted loop puts every tween back to its start before playing forward again.
            MoveTo(0f, false);
            lastPos = -1f;
        }

        internal override void OnRewound()
        {
            // Callbacks at the very start run again on the next pass.
            lastPos = -1f;
            foreach (Item item in items)
                item.completed = false;
        }

        internal override void Evaluate(int loop, float t)
        {
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            MoveTo(backwards ? duration * (1f - t) : duration * t, true);
        }

        private void MoveTo(float pos, bool fireCallbacks)
        {
            float prev = lastPos;
            lastPos = pos;
            if (pos >= prev)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Item item = items[i];
                    if (item.callback != null)
                    {
                        if (fireCallbacks && item.start > prev && item.start <= pos)
                            item.callback();
                        continue;
                    }
                    float end = item.start + item.tween.FullDuration;
                    if (item.start > pos || end < prev)
                        continue;
                    float local = Math.Min(pos - item.start, item.tween.FullDuration);
                    item.tween.Goto(local);
                    if (local >= item.tween.FullDuration && !item.completed)
                    {
                        item.completed = true;
                        if (fireCallbacks && item.tween.onComplete != null)
                            item.tween.onComplete();
                    }
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    Item item = items[i];
                    if (item.tween == null || !item.tween.started)
                        continue;
                    float end = item.start + item.tween.FullDuration;
                    if (item.start > prev || end < pos)
                        continue;
                    float local = Math.Max(pos - item.start, 0f);
                    item.tween.Goto(local);
                    if (local < item.tween.FullDuration)
                        item.completed = false;
                }
            }
        }
    }
}
