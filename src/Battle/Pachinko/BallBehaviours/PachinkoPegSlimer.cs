using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// An orb that slimes the pegs it hits with slimeType, every hitsUntilSlime-th regular or
    /// dull peg hit (every one with the default of 1).
    /// </summary>
    public class PachinkoPegSlimer : MonoBehaviour
    {
        public Peg.SlimeType slimeType = Peg.SlimeType.Slow;
        public int hitsUntilSlime = 1;

        private PachinkoBall _pachinkoBall;
        private int _currentHits;

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        /// <summary>
        /// Counts the hit and returns true when this one is to be slimed; a dummy ball from the aim
        /// preview never slimes.
        /// </summary>
        public bool ShouldSlimeCurrentPeg(Peg peg)
        {
            if (_pachinkoBall != null && _pachinkoBall.IsDummy)
            {
                return false;
            }

            if (peg.pegType != Peg.PegType.REGULAR && peg.pegType != Peg.PegType.DULL)
            {
                return false;
            }

            _currentHits++;
            if (_currentHits < hitsUntilSlime)
            {
                return false;
            }

            _currentHits = 0;
            return true;
        }
    }
}
