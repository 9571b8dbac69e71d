using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// One spawner's share of a battle: where its enemies come from, and which enemy comes on
    /// which turn (0 is the battle's start).
    /// </summary>
    [System.Serializable]
    public class WaveGroup
    {
        [Tooltip("Prefab holding a Spawner; empty uses a spawner at the last slot.")]
        public GameObject spawnPoint;
        public List<WaveData> waveData = new List<WaveData>();

        [System.Serializable]
        public class WaveData
        {
            public int turnNumber;
            public SpawnData spawnData = new SpawnData();
        }

        [System.Serializable]
        public class SpawnData
        {
            public GameObject enemyPrefab;
        }
    }
}
