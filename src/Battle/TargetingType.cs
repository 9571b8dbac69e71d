namespace Battle
{
    /// <summary>
    /// How an orb picks its enemy: SINGLE keeps a living target until it dies, SPELL may move to
    /// any active enemy.
    /// </summary>
    public enum TargetingType
    {
        SINGLE = 0,
        SPELL = 1,
    }
}
