namespace Peglin.Achievements
{
    /// <summary>
    /// The platform side of achievements: AchievementManager adds one unlocker, sets up its data
    /// once, then forwards every unlock to it.
    /// </summary>
    public interface IAchievementUnlocker
    {
        void SetupAchievementData();

        void UnlockAchievement(Achievement a);
    }
}
