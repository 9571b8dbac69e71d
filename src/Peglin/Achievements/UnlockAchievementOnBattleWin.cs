/*
 * While enabled, listens for battle victory and unlocks the configured achievement through
 * AchievementManager. Each victory repeats the request, and the manager ignores it once the
 * achievement is unlocked.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class UnlockAchievementOnBattleWin : MonoBehaviour
    {
        public AchievementData.AchievementId AchievementToUnlock;
        public void OnEnable()
        {
            BattleController.OnVictory += UnlockAchievement;
        }
        private void UnlockAchievement()
        {
            AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementToUnlock]);
        }
        private void OnDisable()
        {
            BattleController.OnVictory -= UnlockAchievement;
        }
    }
}
