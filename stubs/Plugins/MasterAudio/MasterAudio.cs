// Stand-in for the MasterAudio plug-in (namespace DarkTonic.MasterAudio): the scripts that import it
// (AchievementLine) call nothing of it, so it holds nothing; nothing sounds.
namespace DarkTonic.MasterAudio
{
}
