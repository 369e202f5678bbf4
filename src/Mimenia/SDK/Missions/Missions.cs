// The SDK's missions area, which EntityWharf names in its usings; none of its types is used.
namespace Mimenia.SDK.Missions
{
}
