namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// What a tutorial stage waits for before the next stage: every condition on a stage begins
    /// with the stage, and the stage ends once its actions and all its conditions are complete.
    /// </summary>
    public abstract class TutorialCondition : TutorialAction
    {
    }
}
