namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// What an OrientationSettings entry does to its object.
    /// </summary>
    public enum OrientationModifierType { On, Off, Move, Resize, MovePivot, Rotation }
}
