// Stands in for the namespace of the FTW plug-in, which PlayerData, Players and ProfileConverter name
// in their usings; none of them uses a type from it.
namespace FTW
{
}
