namespace ToolBox.Serialization
{
    /// <summary>
    /// Marks a type whose serialized fields the DataSerializer writes to the save files.
    /// </summary>
    public interface ISerializable
    {
    }
}
