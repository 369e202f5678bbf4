/*
 * Opens the GUIManager window of the chosen type, optionally for the owner's first target, or null
 * when there are none. It completes immediately, even when no type is set.
 */
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.GUI.Windows;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Открывает виндоу в GUIManager
/// </summary>
public class TutorialActionUIOpen : TutorialAction
{
    public const string Name = "Windows/OpenWindow";

    [TypeSerialisedFilter(typeof(WindowBase), false)]
    public TypeSerialized Target;

    /// <summary>
    /// Вызвать Open с первой целью владельца.
    /// </summary>
    public bool OpenForTarget;

    protected override void Begin()
    {
        if (Target != null)
        {
            var window = GUIManager.Instance.GetWindow((Type)Target);
            if (OpenForTarget)
            {
                window.Open(Owner.Targets.First(null));
            }
            else
            {
                window.Open();
            }
        }

        Complete();
    }
}
