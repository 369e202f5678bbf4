using System;

/// <summary>
/// What runs tutorial stages one after another (Mimenia.SDK.Tutorial.Tutorial); what a stage shows
/// for it (dialog bubbles, hidden entities) is undone when it stops.
/// </summary>
public interface ITutorialStageController
{
    /// <summary>
    /// Raised once when the controller stops, at its end or cut short.
    /// </summary>
    event Action<ITutorialStageController> OnStopEvent;
}
