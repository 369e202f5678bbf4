// The tutorial's window steps (TutorialStageDialog, TutorialActionUIOpen, TutorialActionPause,
// TutorialActionPlayCutscene) name this namespace; the windows they open are in Mimenia.SDK.GUI.
namespace Mimenia.SDK.GUI.Windows
{
}
