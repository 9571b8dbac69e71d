/*
 * Builds relic prizes for a peg minigame by asking RelicManager for numberOfRewards relics of the
 * chosen rarity and wrapping each in a RelicReward that shares the info widget. Rewards is rebuilt
 * on every call, and its length follows the returned array rather than numberOfRewards.
 */
using System.Collections.Generic;
using UnityEngine;
using Relics;

namespace Peglin.PegMinigame
{
    [CreateAssetMenu(fileName = "New PegMinigameRelics", menuName = "Scenarios/PegMinigameRelics")]
    public class MapDataPegMinigameRelics : MapDataPegMinigame
    {
        public RelicManager relicManager;
        public RelicRarity rarity;
        public GameObject relicInfoWidget;
        public int numberOfRewards = 3;
        
        public override void PopulateRewards()
        {
            Rewards = new List<Reward>();
            Relic[] relicRewards = relicManager.GetMultipleRelicsOfRarity(numberOfRewards, rarity, true);

            foreach(Relic relic in relicRewards)
            {
                RelicReward relicReward = new RelicReward(relic, relicManager, relicInfoWidget);
                Rewards.Add(relicReward);
            }
        }
    }
}
