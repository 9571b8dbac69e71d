// Stand-in for the engine's animation clips (UnityEngine.AnimationClip, AnimationEvent): a clip is
// art, so here it is a name, a length, whether it loops, and the events that the code waits for;
// playing it sends each event's function to the GameObject when the clip's time passes it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
        public float floatParameter;
        public Object objectReferenceParameter;
    }

    public partial class AnimationClip : Object
    {
        /// <summary>Seconds; the host's placeholder clips set it.</summary>
        public float length { get; set; }
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        /// <summary>
        /// Sends the events whose time the clip passes going from one time to another (times counted
        /// from the start of play, so past the length for a looping clip, which fires its events
        /// each loop). Stops early when stillPlaying turns false after an event.
        /// </summary>
        internal void SendEvents(GameObject target, float from, float to, Func<bool> stillPlaying)
        {
            if (target == null || to <= from) return;
            float loopLength = isLooping && length > 0f ? length : 0f;
            var due = new List<KeyValuePair<float, AnimationEvent>>();
            foreach (AnimationEvent e in events)
            {
                if (e == null || string.IsNullOrEmpty(e.functionName)) continue;
                int first = loopLength > 0f ? Math.Max(0, Mathf.FloorToInt((from - e.time) / loopLength)) : 0;
                int last = loopLength > 0f ? Mathf.FloorToInt((to - e.time) / loopLength) : 0;
                for (int k = first; k <= last; k++)
                {
                    float at = e.time + k * loopLength;
                    if (at >= from && at < to) due.Add(new KeyValuePair<float, AnimationEvent>(at, e));
                }
            }
            due.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (KeyValuePair<float, AnimationEvent> item in due)
            {
                target.SendMessage(item.Value.functionName, Argument(item.Value), SendMessageOptions.DontRequireReceiver);
                if (!stillPlaying()) return;
            }
        }

        /// <summary>The one value the event carries, if any: an object, else a text, else a number.</summary>
        private static object Argument(AnimationEvent e)
        {
            if (e.objectReferenceParameter != null) return e.objectReferenceParameter;
            if (!string.IsNullOrEmpty(e.stringParameter)) return e.stringParameter;
            if (e.intParameter != 0) return e.intParameter;
            if (e.floatParameter != 0f) return e.floatParameter;
            return null;
        }
    }
}
