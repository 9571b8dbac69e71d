namespace Peglin.ClassSystem
{
    /// <summary>
    /// The playable classes. Saves store a class by its value and index per-class data by it, so
    /// new classes go at the end; the first is the default.
    /// </summary>
    public enum Class
    {
        Peglin,
        Balladin,
        Roundrel,
        Spinventor
    }
}
