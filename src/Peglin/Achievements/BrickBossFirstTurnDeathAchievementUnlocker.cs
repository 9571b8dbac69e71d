/*
 * Grants the first-turn boss achievement when every object tagged BrickBoss at Start has been
 * brought to exactly zero health before the first turn completes. Eligibility is a single flag
 * that starts true and only ever turns off: either when a turn completes or when an enemy spawns
 * that is not in the initial list. Each enemy destruction recounts the tracked bosses and unlocks
 * once all of them are at zero.
 */
using System.Collections.Generic;
using Battle.Enemies;
using UnityEngine;
// ReSharper disable PossibleMultipleEnumeration

namespace Peglin.Achievements
{
    public class BrickBossFirstTurnDeathAchievementUnlocker : MonoBehaviour
    {
        private List<Enemy> _enemiesToTrack = new List<Enemy>();

        private bool canUnlockAchievement = true;

        private void Start()
        {
            _enemiesToTrack.Clear();
            var enemies = GameObject.FindGameObjectsWithTag("BrickBoss");
            foreach (var go in enemies)
            {
                _enemiesToTrack.Add(go.GetComponent<Enemy>());
            }

            Enemy.OnEnemySpawned += AddEnemyToTrack;
            BattleController.OnTurnComplete += DisableAchievement;
            Enemy.OnEnemyDestroyed += CheckAndUnlockAchievement;
        }

        private void OnDisable()
        {
            Enemy.OnEnemySpawned -= AddEnemyToTrack;
            BattleController.OnTurnComplete -= DisableAchievement;
            Enemy.OnEnemyDestroyed -= CheckAndUnlockAchievement;
        }

        private void AddEnemyToTrack(Enemy e)
        {
            // Any enemy spawned after Start that is not one of the tagged bosses permanently
            // blocks the achievement for this tracker.
            if (!_enemiesToTrack.Contains(e))
            {
                canUnlockAchievement = false;
            }
        }

        private void DisableAchievement()
        {
            if (!canUnlockAchievement) return;
            canUnlockAchievement = false;
        }

        private void CheckAndUnlockAchievement(Enemy enemy)
        {
            if (!canUnlockAchievement) return;
            int deadBossCount = 0;
            foreach(Enemy e in _enemiesToTrack)
            {
                // Only exactly zero counts, so a tracked boss with negative health is not counted
                // as dead.
                if(e.CurrentHealth == 0)
                {
                    deadBossCount++;
                }
            }
            if(deadBossCount == _enemiesToTrack.Count)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN]);
            }                       
        }
    }
}
