/*
 * Relays the animation-event call made at the lob's peak to whatever listens on maxPointReached.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Battle.Attacks
{
    public class BallanxLob : MonoBehaviour
    {
        public UnityEvent maxPointReached;

        public void OnMaxPointReached()
        {
            maxPointReached?.Invoke();
        }
    }
}
