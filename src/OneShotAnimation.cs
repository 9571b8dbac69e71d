/*
 * Plays one AnimationClip once on the attached Animator through its own PlayableGraph. The graph
 * runs on unscaled time, so the clip ignores game time scaling. When the clip ends it fires
 * OnAnimationEnded and tears the graph down.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

[RequireComponent(typeof(Animator))]
public class OneShotAnimation : MonoBehaviour
{
    public AnimationClip Clip;
    public delegate void AnimationEnded();

    public AnimationEnded OnAnimationEnded;

    protected PlayableGraph _graph;
    protected AnimationClipPlayable _clipPlayable;

    protected bool shouldPlay = false;
    public void Play()
    {
        shouldPlay = true;
        // Calling Play again destroys the previous graph first, which restarts the clip from zero.
        if (_graph.IsValid())
        {
            _graph.Destroy();
        }
        _graph = PlayableGraph.Create();
        _graph.SetTimeUpdateMode(DirectorUpdateMode.UnscaledGameTime);

        var playableOutput = AnimationPlayableOutput.Create(_graph, "Animation", GetComponent<Animator>());
        _clipPlayable = AnimationClipPlayable.Create(_graph, Clip);
        playableOutput.SetSourcePlayable(_clipPlayable);

        _graph.Play();
    }

    void Update()
    {
        // Completion is checked each frame against the clip length. shouldPlay makes the callback
        // fire only once per Play.
        if (_clipPlayable.IsValid() && _clipPlayable.GetTime() >= Clip.length)
        {
            if (shouldPlay)
            {
                shouldPlay = false;
                OnAnimationEnded?.Invoke();
                if (_graph.IsValid())
                {
                    _graph.Destroy();
                }
            }
        }
    }

    private void OnDisable()
    {
        // Disabling before the clip ends clears the flag and destroys the graph, so
        // OnAnimationEnded does not fire for that play.
        shouldPlay = false;
        if (_graph.IsValid())
        {
            _graph.Destroy();
        }
    }
}
