using Mimenia.SDK.Entities;

/// <summary>
/// A window open for entities of the town (the buildings it works on).
/// </summary>
public interface ITargetedWindow
{
    EntityBase[] GetTargets();
}
