/*
 * Unlocks the configured achievement when the Enemy on this object is destroyed, optionally only
 * in one map act. An ActRequirement of zero or less accepts any act; a positive value, say 2, must
 * equal MapController.instance.Act. If the achievement is already unlocked, the next destroy event
 * disables this component instead.
 */
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    public class UnlockAchievementOnThisEnemyDying : MonoBehaviour
    {
        public AchievementData.AchievementId AchToUnlock;
        public int ActRequirement = -1;

        private void OnEnable()
        {
            Enemy.OnEnemyDestroyed += CheckAndUnlockAchievement;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDestroyed -= CheckAndUnlockAchievement;
        }

        private void CheckAndUnlockAchievement(Enemy enemy)
        {
            if(ActRequirement > 0 && Map.MapController.instance.Act != ActRequirement)
            {
                return;
            }
            if (AchievementData.Achievements[AchToUnlock].Unlocked)
            {
                enabled = false;
                return;
            }
            if (enemy == GetComponent<Enemy>())
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchToUnlock]);
            }
        }
    }
}
