/*
 * On Awake, spawns a standalone root GameObject carrying the brick boss first-turn tracker,
 * independent of this object's lifetime.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class BrickBossSpawnFirstTurnDeathAchievement : MonoBehaviour
    {
        private void Awake()
        {
            GameObject unlocker = new GameObject("BrickBossFirstTurnDeathUnlocker");
            unlocker.AddComponent<BrickBossFirstTurnDeathAchievementUnlocker>();
        }
    }
}
