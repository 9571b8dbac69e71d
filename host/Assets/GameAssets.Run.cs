// The run's assets: the battles that the maps' nodes and the map controller's pools draw from
// (easy, random, elite and boss; the rooms' map data are the rooms' own assets) and the terms
// that the run's scenes show. The battles' boards and enemies are the battle's assets, filled in
// by its own part (CreateBattleAssets runs after this).
using System.Collections.Generic;
using Data;
using Relics;
using UnityEngine;

namespace Host
{
    public static partial class GameAssets
    {
        public static List<MapDataBattle> EasyBattles { get; private set; }
        public static List<MapDataBattle> RandomBattles { get; private set; }
        public static List<MapDataBattle> EliteBattles { get; private set; }
        /// <summary>The act's boss battles (the map's final node).</summary>
        public static List<MapDataBattle> BossBattles { get; private set; }

        static partial void CreateRunAssets()
        {
            EasyBattles = new List<MapDataBattle> { BattleData("EasyBattle1", RelicRarity.NONE), BattleData("EasyBattle2", RelicRarity.NONE) };
            RandomBattles = new List<MapDataBattle> { BattleData("RandomBattle1", RelicRarity.NONE), BattleData("RandomBattle2", RelicRarity.NONE) };
            EliteBattles = new List<MapDataBattle> { BattleData("EliteBattle", RelicRarity.RARE) };
            BossBattles = new List<MapDataBattle> { BattleData("BossBattle", RelicRarity.BOSS) };

            Term("Map/forest_name", "Forest");
            Term("Map/castle_name", "Castle");
            Term("Menu/floor_label", "Floor");
            Term("Menu/play_cruciball", "Cruciball");
            Term("Menu/save_data_corrupted", "Your save data was corrupted. It was backed up and a new save was started.");
        }

        private static MapDataBattle BattleData(string name, RelicRarity rarity)
        {
            MapDataBattle battle = MapDataOf<MapDataBattle>(name);
            battle.waveGroups = new Battle.WaveGroup[0];
            battle.starterSpawns = new List<Battle.StarterSpawn>();
            battle.battleDoodads = new GameObject[0];
            battle.grantedRelicRarity = rarity;
            return battle;
        }

        private static T MapDataOf<T>(string name) where T : Worldmap.MapData
        {
            T data = ScriptableObject.CreateInstance<T>();
            data.name = name;
            return data;
        }
    }
}
