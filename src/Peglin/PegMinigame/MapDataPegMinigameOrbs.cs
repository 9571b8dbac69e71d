/*
 * Builds numberOfRewards orb prizes for a peg minigame, each an OrbReward for a random orb from a
 * pool that DeckManager picks anew for every prize.
 */
using System.Collections.Generic;
using UnityEngine;
using Relics;

namespace Peglin.PegMinigame
{
    [CreateAssetMenu(fileName = "New PegMinigameOrbPrize", menuName = "Scenarios/PegMinigameOrbPrize")]
    public class MapDataPegMinigameOrbs : MapDataPegMinigame
    {
        public DeckManager deckManager;
        public int numberOfRewards = 3;

        public override void PopulateRewards()
        {
            Rewards = new List<Reward>();
            List<int> indexes = new List<int>();
            for (int i = 0; i < numberOfRewards; i++)
            {
                List<GameObject> orbs = deckManager.GetRandomOrbPool();
                int index = Random.Range(0, orbs.Count);

                // Re-rolls a used index only while numberOfRewards is below the pool size, so the
                // loop cannot run forever. With 3 rewards and a 3-orb pool, no re-roll happens and
                // repeats are possible. Indexes are compared across pools, not orbs.
                while (indexes.Contains(index) && numberOfRewards < orbs.Count)
                {
                    index = Random.Range(0, orbs.Count);
                }
                indexes.Add(index);

                Rewards.Add(new OrbReward(orbs[index], deckManager));
            }

        }

    }

}
