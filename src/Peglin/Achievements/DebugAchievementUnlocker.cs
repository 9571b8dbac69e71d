/*
 * Logging-only unlocker. Setup checks that every dictionary entry's Achievement.Id matches its key
 * and logs an error for each mismatch. Unlocking sets the shared Unlocked flag; it logs every
 * request but logs the unlock only the first time.
 */
using Battle.Enemies;
using UnityEngine;

namespace Peglin.Achievements
{
    public class DebugAchievementUnlocker : MonoBehaviour, IAchievementUnlocker
    {
        public void SetupAchievementData()
        {
            Debug.Log("Setting up achievement data... Debug achievements set to default.");
            Debug.Log("Testing static achievement data...");
            foreach(var ach in AchievementData.Achievements)
            {
                if(ach.Key != ach.Value.Id)
                {
                    Debug.LogError($"Achievement key {ach.Key} does not match value {ach.Value.Id} in achievement data!");
                }
            }
        }

        public void UnlockAchievement(Achievement a)
        {
            Debug.Log($"Requested Achievement {a.Id} unlock...");
            if (!a.Unlocked)
            {
                Debug.Log($"Achievement {a.Id} unlocked!");
                a.Unlocked = true;
            }
        }
    }
}
