using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle
{
    public static class SpawnerFactory
    {
        /// <summary>
        /// Makes the spawner of one wave group: a copy of its spawn point prefab (which holds a
        /// Spawner), or a plain spawner whose enemies appear in their slots.
        /// </summary>
        public static Spawner CreateSpawner(WaveGroup waveGroup, EnemyManager enemyManager, StatusEffectData statusEffectData,
            RelicManager relicManager, EnemyInfoManager enemyInfoManager)
        {
            bool hasSpawnPoint = waveGroup.spawnPoint != null;
            GameObject spawnerObject = hasSpawnPoint ? Object.Instantiate(waveGroup.spawnPoint) : new GameObject("Spawner");
            Spawner spawner = spawnerObject.GetComponent<Spawner>();
            if (spawner == null)
            {
                spawner = spawnerObject.AddComponent<Spawner>();
            }
            spawner.Initialize(waveGroup, hasSpawnPoint, enemyManager, statusEffectData, relicManager, enemyInfoManager);
            return spawner;
        }
    }
}
