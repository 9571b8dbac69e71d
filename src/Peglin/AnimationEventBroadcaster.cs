/*
 * Relays animation events to code: the two public methods fire matching delegates, which start as
 * no-op lambdas so that invoking them with no subscribers is harmless.
 */
using UnityEngine;

namespace Peglin
{
    public class AnimationEventBroadcaster : MonoBehaviour
    {
        public System.Action OnAnimationFinished = () => { };
        public System.Action OnAnimationAction = () => { };

        public void AnimationAction()
        {
            OnAnimationAction?.Invoke();
        }

        public void AnimationFinished()
        {
            OnAnimationFinished?.Invoke();
        }
    }
}
