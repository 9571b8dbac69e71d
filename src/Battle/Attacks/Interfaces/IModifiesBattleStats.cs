namespace Battle.Attacks.Interfaces
{
    /// <summary>
    /// Orb components whose stats change each time the orb is fired, for the rest of the battle
    /// (called on the fired copy).
    /// </summary>
    public interface IModifiesBattleStats
    {
        void ModifyStatsOnFire();
    }
}
