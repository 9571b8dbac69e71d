/*
 * On its first enable, spawns a standalone object with UnlockAchievementOnBattleWin and copies the
 * chosen id into it; _spawned stops later re-enables from adding more.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class SpawnAchievementUnlockerForBattleEnd : MonoBehaviour
    {
        public AchievementData.AchievementId AchievementToUnlock;

        private bool _spawned;

        private void OnEnable()
        {
            if (!_spawned) {
                GameObject unlocker = new GameObject("BattleEndAchievementUnlocker");
                UnlockAchievementOnBattleWin achievement = unlocker.AddComponent<UnlockAchievementOnBattleWin>();
                // Assigned after AddComponent has already run the new component's OnEnable; this
                // works because the id is read only when victory fires.
                achievement.AchievementToUnlock = AchievementToUnlock;
                _spawned = true;
            }
        }
    }
}
