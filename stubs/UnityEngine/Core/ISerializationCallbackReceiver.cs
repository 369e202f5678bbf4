// Stands in for Unity's ISerializationCallbackReceiver: the asset reader calls OnAfterDeserialize
// on an object it has filled, as Unity does after loading.
namespace UnityEngine {
    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
