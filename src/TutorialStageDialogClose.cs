/*
 * Hides this root's bubble dialog and the tutorial interface window, passing Weak to Hide, then
 * completes at once.
 */
using System;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Закрывает окно диалогов
/// </summary>
public class TutorialStageDialogClose : TutorialAction
{
    public const string Name = "Windows/DialogClose";

    public const string Description = "Скрывает окно диалогов.";

    [NonSerialized] public bool Weak;

    protected override void Begin()
    {
        BubbleDialog.Hide(Root);
        UITutorialInterface.Hide(Weak);
        Complete();
    }
}
