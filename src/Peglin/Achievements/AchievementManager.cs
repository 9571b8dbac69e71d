/*
 * Keeps one persistent AchievementManager, which is created on demand if no scene copy has woken.
 * It owns an IAchievementUnlocker component added to its own GameObject and filters unlock
 * requests before passing them on. A request is dropped when the global switch is off or the
 * achievement is already flagged. Otherwise the unlocker handles it, and persistent player data is
 * refreshed unless the caller opts out.
 */
using UnityEngine;

namespace Peglin.Achievements
{
    public class AchievementManager : MonoBehaviour
    {
        public IAchievementUnlocker Unlocker { get { return _unlocker; } }

        private IAchievementUnlocker _unlocker;
        private static AchievementManager _instance;
        public static bool AchievementsOn = true; // Manual override for achievements - should default to true so it needs to be flipped manually

        private void Awake()
        {
            _instance = this;
            InternalInitialize();
        }

        public static AchievementManager Instance
        {
            get
            {
                // Unity's overloaded equality also treats a destroyed manager as null, so a fresh
                // one is built after the old object is gone.
                if (_instance == null)
                {
                    _instance = new GameObject("AchievementManager").AddComponent<AchievementManager>();
                    _instance.InternalInitialize();
                }

                return _instance;
            }
        }

        public void Initialize()
        {
            if (_unlocker == null)
            {
                Debug.LogError("We failed initializing the AchievementsManager");
            }
        }

        public void UnlockAchievement(Achievement a, bool updatePlayerData = true)
        {
            if (!AchievementsOn || a.Unlocked)
            {
                return;
            }

            _unlocker.UnlockAchievement(a);
            if (updatePlayerData)
            {
                Saving.PersistentPlayerData.Instance.UpdateAchievements();
            }
        }

        public void InternalInitialize()
        {
            DontDestroyOnLoad(this);
            _unlocker = gameObject.AddComponent<SteamStatsManager>();
            _unlocker.SetupAchievementData();
        }
    }
}
