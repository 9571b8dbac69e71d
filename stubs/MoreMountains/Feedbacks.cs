// Stand-in for MoreMountains Feedbacks (MoreMountains.Feedbacks): a feedbacks player. The
// feedbacks themselves are art (shakes, flashes, sounds), so playing only records that it played.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        /// <summary>How many times PlayFeedbacks has been called on this player.</summary>
        public int TimesPlayed { get; private set; }

        public void PlayFeedbacks()
        {
            TimesPlayed++;
        }
    }
}
