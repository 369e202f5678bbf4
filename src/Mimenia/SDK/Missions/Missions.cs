// The SDK's missions area, which EntityWharf names in its usings; none of its types is used yet.
namespace Mimenia.SDK.Missions
{
}
