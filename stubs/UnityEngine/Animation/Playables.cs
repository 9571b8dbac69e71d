// Stand-in for the engine's playables (UnityEngine.Playables, UnityEngine.Animations): a graph plays
// a clip on an animator outside its controller; the clip's time advances each frame (in game or
// unscaled time) while the graph plays, and its events go to the animator's GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
    /// <summary>
    /// Two of the engine's four modes exist here, with the engine's numbers; DSPClock and Manual
    /// are absent.
    /// </summary>
    public enum DirectorUpdateMode
    {
        GameTime = 1,
        UnscaledGameTime = 2
    }

    public partial struct PlayableGraph
    {
        internal sealed class Data
        {
            public DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
            public bool playing;
            public bool destroyed;
            public readonly List<AnimationClipPlayable.Data> clips = new List<AnimationClipPlayable.Data>();
            public readonly List<AnimationPlayableOutput.Data> outputs = new List<AnimationPlayableOutput.Data>();
        }

        private static readonly List<Data> _playing = new List<Data>();
        internal readonly Data data;

        static PlayableGraph()
        {
            EngineLoop.TweenStep += Advance;
            EngineLoop.ResetAll += () => _playing.Clear();
        }

        private PlayableGraph(Data data)
        {
            this.data = data;
        }

        public static PlayableGraph Create()
        {
            return new PlayableGraph(new Data());
        }

        public bool IsValid()
        {
            return data != null && !data.destroyed;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            data.mode = value;
        }

        public void Play()
        {
            if (!IsValid() || data.playing) return;
            data.playing = true;
            _playing.Add(data);
        }

        public void Destroy()
        {
            if (data == null) return;
            data.destroyed = true;
            data.playing = false;
            _playing.Remove(data);
        }

        /// <summary>
        /// Unlike the engine, no pose is applied to the animator: each frame only moves every
        /// clip's time by the scaled or unscaled step and sends its events to outputs fed by that
        /// clip, so a clip with no output advances without any effect.
        /// </summary>
        private static void Advance(float scaled, float unscaled)
        {
            foreach (Data graph in _playing.ToArray())
            {
                if (graph.destroyed) continue;
                float dt = graph.mode == DirectorUpdateMode.UnscaledGameTime ? unscaled : scaled;
                foreach (AnimationClipPlayable.Data clip in graph.clips.ToArray())
                {
                    float from = clip.time;
                    clip.time += dt;
                    if (clip.clip == null) continue;
                    foreach (AnimationPlayableOutput.Data output in graph.outputs)
                        if (output.source == clip && output.target != null)
                            clip.clip.SendEvents(output.target.gameObject, from, clip.time, () => !graph.destroyed);
                }
            }
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public partial struct AnimationClipPlayable
    {
        internal sealed class Data
        {
            public PlayableGraph.Data graph;
            public AnimationClip clip;
            public float time;
        }

        internal readonly Data data;

        private AnimationClipPlayable(Data data)
        {
            this.data = data;
        }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            var data = new Data { graph = graph.data, clip = clip };
            graph.data.clips.Add(data);
            return new AnimationClipPlayable(data);
        }

        public bool IsValid()
        {
            return data != null && !data.graph.destroyed;
        }

        /// <summary>Seconds played since the graph started playing it.</summary>
        public double GetTime()
        {
            return data != null ? data.time : 0.0;
        }
    }

    public partial struct AnimationPlayableOutput
    {
        internal sealed class Data
        {
            public string name;
            public Animator target;
            public AnimationClipPlayable.Data source;
        }

        private readonly Data _data;

        private AnimationPlayableOutput(Data data)
        {
            _data = data;
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var data = new Data { name = name, target = target };
            graph.data.outputs.Add(data);
            return new AnimationPlayableOutput(data);
        }

        public void SetSourcePlayable(AnimationClipPlayable playable)
        {
            _data.source = playable.data;
        }
    }
}
