using System.Collections.Generic;
using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// A field of pegs under this object, as on the main menu boards: it turns a random peg into a
    /// reset peg, resets them all, and gives the position of a random peg to drop orbs above.
    /// </summary>
    public class RandomPegField : MonoBehaviour
    {
        private Peg[] _pegs;

        private Peg[] Pegs
        {
            get
            {
                if (_pegs == null)
                {
                    _pegs = GetComponentsInChildren<Peg>(true);
                }

                return _pegs;
            }
        }

        /// <summary>
        /// Picks among enabled regular pegs that take the reset type; does nothing when none is
        /// left.
        /// </summary>
        public void ConvertRandomPegToReset()
        {
            var candidates = new List<Peg>();
            foreach (Peg peg in Pegs)
            {
                if (peg != null && peg.gameObject.activeInHierarchy && !peg.IsDisabled() &&
                    peg.pegType == Peg.PegType.REGULAR && peg.SupportsPegType(Peg.PegType.RESET))
                {
                    candidates.Add(peg);
                }
            }

            if (candidates.Count > 0)
            {
                candidates[Random.Range(0, candidates.Count)].ConvertPegToType(Peg.PegType.RESET);
            }
        }

        /// <summary>
        /// Brings every peg back, hidden or popped, as a regular peg.
        /// </summary>
        public void ResetAllPegs(bool criticalHitActive)
        {
            foreach (Peg peg in Pegs)
            {
                if (peg == null)
                {
                    continue;
                }

                if (!peg.gameObject.activeSelf)
                {
                    peg.gameObject.SetActive(true);
                }

                peg.Reset(criticalHitActive);
            }
        }

        /// <summary>
        /// The center of a random peg, or this object's position when the field holds none.
        /// </summary>
        public Vector3 GetRandomPegPosition()
        {
            if (Pegs.Length == 0)
            {
                return transform.position;
            }

            return Pegs[Random.Range(0, Pegs.Length)].GetCenterOfPeg();
        }
    }
}
