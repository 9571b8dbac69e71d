namespace Battle.StatusEffects
{
    /// <summary>
    /// Every kind of status effect, on the player or on an enemy. Assets store the value as an
    /// int, so new values go at the end.
    /// </summary>
    public enum StatusEffectType
    {
        None = 0,
        Thorned = 1,
        Stunned = 2,
        Blind = 3,
        Reflect = 4,
        Poison = 5,
        Confusion = 6,
        Balance = 7,
        Finesse = 8,
        Dexterity = 9,
        Ballwark = 10,
        Strength = 11,
        // Ephemeral effects: they act on the pegboard when applied and are never tracked.
        Slimed = 12,
        Webbed = 13,
        Rigged = 14,
        ShieldPegs = 15,
        FlamePegs = 16,
    }
}
