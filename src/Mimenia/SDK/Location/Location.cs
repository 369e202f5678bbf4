// The SDK's location namespace, which the plug-in wrappers name in their usings; no caller uses a
// type from it yet.
namespace Mimenia.SDK.Location {
}
