namespace Mimenia.SDK
{
    /// <summary>
    /// An object saved as and loaded from data of type T (a JsonObject for the save).
    /// </summary>
    public interface ISerializable<T>
    {
        T Serialize();

        void Deserialize(T _data);
    }
}

// Named by the entity scripts' usings; the serialization types themselves are in Mimenia.SDK.
namespace Mimenia.SDK.Serialization
{
}
