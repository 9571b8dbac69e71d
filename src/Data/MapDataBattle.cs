/*
 * Holds a battle node's setup for the map: the peg layout, the wave groups that bring enemies in
 * by turn, enemies on the field from the start, slot count, doodads, relic rarity and gold
 * modifier; GetSceneType reports BATTLE.
 */
using System.Collections.Generic;
using Battle;
using Battle.Enemies;
using Relics;
using UnityEngine;
using Worldmap;

namespace Data
{
    /// <summary>
    /// The kind of scene a map node opens.
    /// </summary>
    public enum SceneType
    {
        BATTLE,
        SCENARIO,
        TREASURE,
        STORE,
        PEG_MINIGAME
    }

    [CreateAssetMenu(fileName = "New Battle", menuName = "Scenarios/Battle")]
    public class MapDataBattle : MapData
    {
        public PegLayout pegLayout;
        public WaveGroup[] waveGroups;
        public List<StarterSpawn> starterSpawns;
        public int NumberOfSlots = -1;
        public GameObject[] battleDoodads;
        /// <summary>
        /// NONE lets the cruciball level decide the relic rarity offered after the battle.
        /// </summary>
        public RelicRarity grantedRelicRarity = RelicRarity.NONE;
        public int availableGoldModifier = 0;

        public override SceneType GetSceneType()
        {
            return SceneType.BATTLE;
        }
    }
}
