/*
 * Placeholder unlocker whose two interface methods only log a warning; nothing is recorded, so
 * achievements passed to it keep Unlocked false.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class GogStatsManager : MonoBehaviour, IAchievementUnlocker
    {
        public void UnlockAchievement(Achievement a)
        {
            Debug.LogWarning("Steamworks Achievement interface called even though Steamworks is disabled!");
        }

        public void SetupAchievementData()
        {
            Debug.LogWarning("Steamworks Achievement interface called even though Steamworks is disabled!");
        }
    }
}
