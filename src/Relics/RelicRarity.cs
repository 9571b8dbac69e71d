namespace Relics
{
    /// <summary>
    /// Which pool a relic is offered from. NONE is the rare scenario pool (relics that only events
    /// give) and also means "no relic" where a battle or an override grants none; UNAVAILABLE relics
    /// are never offered.
    /// </summary>
    public enum RelicRarity
    {
        NONE,
        COMMON,
        RARE,
        BOSS,
        UNAVAILABLE
    }
}
