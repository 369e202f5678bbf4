// The SDK's dependency injection namespace: the scripts that import it (OrderPrefab) use none of its
// types, so nothing of it is written.
namespace Mimenia.SDK.DI
{
}
