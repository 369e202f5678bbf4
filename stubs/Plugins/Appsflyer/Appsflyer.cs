// Stand-in for the AppsFlyer attribution plug-in behind the SDK's Mimenia.SDK.Plugins.Appsflyer: the
// scripts that import it call nothing of it, so it holds nothing; no event is sent anywhere.
namespace Mimenia.SDK.Plugins.Appsflyer
{
}
