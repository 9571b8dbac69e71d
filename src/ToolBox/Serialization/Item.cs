/*
 * Wraps a single value of type T in a serializable class that implements ISerializable.
 */
namespace ToolBox.Serialization
{
    [System.Serializable]
    public class Item<T> : ISerializable
    {
        public T Value;
    }
}
