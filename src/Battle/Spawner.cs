using System;
using System.Collections.Generic;
using Battle.Enemies;
using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// Brings one wave group's enemies into the battle. The battle's turns are counted from 0 (its
    /// start); each Spawn call brings in every enemy whose turn has come, while its row has room.
    /// An enemy that finds no room waits for a later call. A forced spawn (the field is empty)
    /// brings the next turn's enemies in early.
    /// </summary>
    public class Spawner : MonoBehaviour
    {
        [Tooltip("Where enemies appear before moving into their slot; this object when empty.")]
        [SerializeField] private Transform _spawnPointPosition;

        private EnemyManager _enemyManager;
        private EnemyInfoManager _enemyInfoManager;
        private StatusEffectData _statusEffectData;
        private RelicManager _relicManager;
        private bool _hasSpawnPoint;
        private readonly List<WaveGroup.WaveData> _pending = new List<WaveGroup.WaveData>();
        private readonly List<Enemy> _arriving = new List<Enemy>();
        private int _spawnAnimationsInProgress;
        private int _currentTurn;

        public Transform SpawnPointPosition => _spawnPointPosition != null ? _spawnPointPosition : transform;

        public void Initialize(WaveGroup waveGroup, bool hasSpawnPoint, EnemyManager enemyManager, StatusEffectData statusEffectData,
            RelicManager relicManager, EnemyInfoManager enemyInfoManager)
        {
            _enemyManager = enemyManager;
            _statusEffectData = statusEffectData;
            _relicManager = relicManager;
            _enemyInfoManager = enemyInfoManager;
            _hasSpawnPoint = hasSpawnPoint;
            _pending.Clear();
            _currentTurn = 0;
            if (waveGroup != null && waveGroup.waveData != null)
            {
                foreach (WaveGroup.WaveData wave in waveGroup.waveData)
                {
                    if (wave != null && wave.spawnData != null && wave.spawnData.enemyPrefab != null) _pending.Add(wave);
                }
            }
            // Stable order by turn, so enemies of the same turn keep the order they were listed in.
            for (int i = 1; i < _pending.Count; i++)
            {
                WaveGroup.WaveData wave = _pending[i];
                int j = i - 1;
                while (j >= 0 && _pending[j].turnNumber > wave.turnNumber)
                {
                    _pending[j + 1] = _pending[j];
                    j--;
                }
                _pending[j + 1] = wave;
            }
        }

        private void OnEnable()
        {
            BattleController.OnTurnComplete += HandleTurnComplete;
        }

        private void OnDisable()
        {
            BattleController.OnTurnComplete -= HandleTurnComplete;
        }

        private void HandleTurnComplete()
        {
            _currentTurn++;
        }

        public void Spawn(bool forceEarlySpawn)
        {
            if (_pending.Count == 0) return;
            if (forceEarlySpawn && _pending[0].turnNumber > _currentTurn)
            {
                _currentTurn = _pending[0].turnNumber;
            }

            for (int i = 0; i < _pending.Count && _pending[i].turnNumber <= _currentTurn;)
            {
                GameObject prefab = _pending[i].spawnData.enemyPrefab;
                if (!_enemyManager.HasRoomFor(prefab))
                {
                    i++;
                    continue;
                }

                _pending.RemoveAt(i);
                Enemy enemy = _enemyManager.SpawnEnemy(prefab, _hasSpawnPoint ? SpawnPointPosition.position : (Vector3?)null,
                    _statusEffectData, _relicManager);
                if (_enemyInfoManager != null) _enemyInfoManager.PopSpawn();
                if (enemy != null) StartSpawnAnimation(enemy);
            }
        }

        private void StartSpawnAnimation(Enemy enemy)
        {
            _arriving.Add(enemy);
            _spawnAnimationsInProgress++;
            Action finished = null;
            finished = () =>
            {
                enemy.UnregisterOnSpawnAnimationEnd(finished);
                _spawnAnimationsInProgress--;
            };
            enemy.RegisterOnSpawnAnimationEnd(finished);
            enemy.PlaySpawningAnimation();
        }

        /// <summary>True while a spawned enemy plays its spawn animation or is still moving into its slot.</summary>
        public bool IsSpawning()
        {
            _arriving.RemoveAll(enemy => enemy == null || !enemy.gameObject.activeInHierarchy || !enemy.CurrentlyActing);
            return _spawnAnimationsInProgress > 0 || _arriving.Count > 0;
        }

        public bool HasSpawnsLeft()
        {
            return _pending.Count > 0;
        }
    }
}
