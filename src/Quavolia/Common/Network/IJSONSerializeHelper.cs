namespace Quavolia.Common.Network
{
    /// <summary>
    /// MiniJSON writes the object returned here in place of the implementing value.
    /// </summary>
    public interface IJSONSerializeHelper
    {
        object CreateJSONSerializableObject();
    }
}
