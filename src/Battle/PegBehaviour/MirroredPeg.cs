/*
 * Keeps two pegs linked as mirror images. At Start, a peg without a partner clones itself at its
 * position flipped across x = 0 and links the two. When either peg is hit, the other is activated
 * too. A _hit flag, cleared every LateUpdate and on refresh, stops a peg from being activated by
 * its partner after it was already hit in the same frame.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class MirroredPeg : MonoBehaviour
    {
        public Vector2 mirrorVector = Vector2.left;

        [ReadOnly]
        public MirroredPeg mirrorPair;
        private Peg _peg;
        private bool _hit = false;

        private void OnEnable()
        {
            BattleController.onRefreshPotionActivated += HandleRefreshPegHit;
            Peg.OnPegHit += CheckForPegHit;
        }

        private void OnDisable()
        {
            BattleController.onRefreshPotionActivated -= HandleRefreshPegHit;
            Peg.OnPegHit -= CheckForPegHit;
        }

        void Awake()
        {
            _peg = GetComponent<Peg>();
        }

        private void Start()
        {
            // The clone gets mirrorPair set before its own Start runs, so it does not clone itself
            // again.
            if (mirrorPair == null)
            {
                Vector2 mirroredPos = transform.position;
                // Only a negative x in mirrorVector flips the position, and y is never used. For
                // example, (3, 2) becomes (-3, 2).
                if (mirrorVector.x < 0)
                {
                    mirroredPos.x *= -1.0f;
                }

                GameObject dupe = Instantiate(this.gameObject, mirroredPos, Quaternion.identity);
                dupe.transform.parent = transform.parent;
                mirrorPair = dupe.GetComponent<MirroredPeg>();
                mirrorPair.mirrorPair = this;

                Peg peg = dupe.GetComponentInChildren<Peg>();
                // The clone is announced through OnPegAdded so that listeners learn about the new
                // peg.
                Peg.OnPegAdded?.Invoke(peg.gameObject);
            }
        }

        private void CheckForPegHit(Peg.PegType pegType, Peg peg)
        {
            if (peg != _peg) return;           // We must be the SAME peg object
            if (pegType == Peg.PegType.RESET) return; // Don't want to break Cosmorb

            _hit = true;
            mirrorPair.MirroredHit();
        }

        public void MirroredHit()
        {
            // Disabled pegs and pegs already hit this frame are not activated.
            if (!_hit && !_peg.IsDisabled())
            {
                _peg.PegActivated(true);
            }
        }

        private void HandleRefreshPegHit()
        {
            _hit = false;
        }

        void LateUpdate()
        {
            // Clearing the flag every frame limits the guard to hits within the same frame.
            _hit = false;
        }

        private void OnDrawGizmos() // So we can see which pegs these are
        {
            Vector2 mirroredPos = transform.position;
            if (mirrorVector.x < 0)
            {
                mirroredPos.x *= -1.0f;
            }

            // The gizmo shows where the partner will be cloned, using the same flip rule as Start.
            Gizmos.DrawSphere(mirroredPos, 0.2f);
        }
    }
}
