// The namespace the zone border files name in their usings; they take nothing from it.
namespace Mimenia.SDK.DataBase.LocalStorage
{
}
