/*
 * Unlocks the first-turn boss achievement when the enemy on this object is damaged to zero or
 * below during its spawn turn. The spawn event for this enemy opens the window, and the next
 * completed turn closes it. Each damage event for this enemy checks health while the window is
 * open.
 */
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    [RequireComponent(typeof(Enemy))]
    public class UnlockAchievementOnFirstTurnDeath : MonoBehaviour
    {
        /// <summary>
        /// Not serialized, so every instance uses this id regardless of inspector data.
        /// </summary>
        AchievementData.AchievementId achToUnlock = AchievementData.AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN;

        /// <summary>
        /// Starts false, so the window opens only if this enemy's spawn event fires after the
        /// component is enabled.
        /// </summary>
        private bool canUnlockAchievement = false;
        private Enemy thisEnemy;

        private void OnEnable()
        {
            if(thisEnemy == null)
            {
                thisEnemy = GetComponent<Enemy>();
            }
            Enemy.OnEnemySpawned += EnableAchievement;
            BattleController.OnTurnComplete += DisableAchievement;
            Enemy.OnEnemyDamaged += UnlockAchievement;
            // Checked after subscribing so that setting enabled to false runs OnDisable, which
            // removes the three handlers just added.
            if(AchievementData.Achievements[achToUnlock].Unlocked)
            {
                this.enabled = false;
                return;
            }
        }

        private void OnDisable()
        {
            Enemy.OnEnemySpawned -= EnableAchievement;
            BattleController.OnTurnComplete -= DisableAchievement;
            Enemy.OnEnemyDamaged -= UnlockAchievement;
        }

        private void EnableAchievement(Enemy e)
        {
            if (e == thisEnemy)
            {
                canUnlockAchievement = true;
            }
        }

        private void DisableAchievement()
        {
            if (!canUnlockAchievement) return;
            canUnlockAchievement = false;
        }

        private void UnlockAchievement(Enemy e, float damage)
        {
            if (!canUnlockAchievement) return;
            if (e != thisEnemy) return;
            if (e.CurrentHealth <= 0)
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[achToUnlock]);
            }            
        }
    }
}
