namespace Battle.Attacks.Interfaces
{
    /// <summary>
    /// Orb components whose stats change each time the orb is fired, kept for the run (called on
    /// the deck's own orb).
    /// </summary>
    public interface IModifiesPermanentStats
    {
        void ModifyStatsOnFire();
    }
}
