// The SDK's location namespace, which the plug-in wrappers name in their usings; no caller uses a
// type from it.
namespace Mimenia.SDK.Location {
}
