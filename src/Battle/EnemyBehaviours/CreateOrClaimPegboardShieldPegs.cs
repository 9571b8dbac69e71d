/*
 * Gives an enemy its own set of shield pegs and breaks them when it dies. One frame after Start it
 * claims unclaimed shield overlays in random order, up to numShieldPegs. Any shortfall is filled
 * by asking the peg manager to shield regular pegs. OnEnemyDeath breaks the pegs it still owns,
 * then breaks unclaimed ones until numShieldPegs have gone in total.
 */
using Battle.PegBehaviour;
using Battle.Pachinko;
using PeglinUtils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class CreateOrClaimPegboardShieldPegs : MonoBehaviour
    {
        /// <summary>
        /// Target count for both claiming and breaking.
        /// </summary>
        public int numShieldPegs = 3;

        /// <summary>
        /// Null until the coroutine's first frame has passed, which OnEnemyDeath allows for.
        /// </summary>
        private List<PegShieldOverlay> _myShieldPegs;
        private BattleController _battleController;

        private void Start()
        {
            // The coroutine's first step yields, so _battleController on the next line is set
            // before the coroutine reads it.
            StartCoroutine(CheckForShieldPegs());

            _battleController = FindObjectOfType<BattleController>();
        }

        private IEnumerator CheckForShieldPegs()
        {
            // Wait a bit for the pegs to be placed
            yield return null;

            _myShieldPegs = new List<PegShieldOverlay>();

            PegShieldOverlay[] existingShieldPegs = FindObjectsOfType<PegShieldOverlay>();
            // Shuffled so each enemy claims a random subset rather than always the first ones
            // found.
            existingShieldPegs.Shuffle();
            int shieldPegCount = 0;
            foreach (PegShieldOverlay shieldPeg in existingShieldPegs)
            {
                // Claimed overlays belong to another enemy and are skipped.
                if (!shieldPeg.isClaimed)
                {
                    _myShieldPegs.Add(shieldPeg);
                    shieldPeg.isClaimed = true;
                    shieldPegCount++;

                    if (shieldPegCount >= numShieldPegs)
                    {
                        break;
                    }
                }
            }

            // With a target of 3 and only one free overlay found, 2 regular pegs are shielded.
            int pegsToShield = numShieldPegs - shieldPegCount;

            if (pegsToShield > 0)
            {
                List<Peg> newShieldPegs = _battleController.pegManager.ApplyShieldToRegularPegs(pegsToShield);

                // The manager may return null or fewer pegs than asked; only the returned ones are
                // recorded.
                if (newShieldPegs != null && newShieldPegs.Count > 0)
                {
                    foreach (Peg p in newShieldPegs)
                    {
                        _myShieldPegs.Add(p.GetComponentInChildren<PegShieldOverlay>());
                    }
                }
            }
        }

        public void OnEnemyDeath()
        {
            int numShieldPegsDestroyed = 0;

            // Destroy all my shield pegs
            if (_myShieldPegs != null && _myShieldPegs.Count > 0)
            {
                foreach (PegShieldOverlay myShieldPeg in _myShieldPegs)
                {
                    // Destroyed overlays and those already inactive are skipped and do not count
                    // toward the total.
                    if (myShieldPeg != null && myShieldPeg.gameObject.activeInHierarchy)
                    {
                        myShieldPeg.GetComponentInParent<Peg>().BreakShieldPegImmediately();
                        numShieldPegsDestroyed++;
                    }
                }

                _myShieldPegs.Clear();
            }

            // Tops the total up to numShieldPegs: if 1 of 3 owned pegs was still standing, 2
            // unclaimed shield pegs are also broken.
            if (numShieldPegsDestroyed < numShieldPegs)
            {
                PegShieldOverlay[] existingShieldPegs = FindObjectsOfType<PegShieldOverlay>();
                existingShieldPegs.Shuffle();
                int numPegsToBreak = numShieldPegs - numShieldPegsDestroyed;

                foreach (PegShieldOverlay existingShieldPeg in existingShieldPegs)
                {
                    // Only active, unclaimed overlays are taken, leaving other enemies' pegs
                    // alone.
                    if (existingShieldPeg.gameObject.activeInHierarchy && !existingShieldPeg.isClaimed)
                    {
                        existingShieldPeg.GetComponentInParent<Peg>().BreakShieldPegImmediately();
                        numPegsToBreak--;

                        if (numPegsToBreak <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
