using System;

/// <summary>
/// GUI events that many objects listen to: the main UI shown or hidden, and drags of recipes and
/// mob orders out of the windows.
/// </summary>
public static class UIEventManager
{
    public static event Action<bool> OnUIVisibilityChanged;
    public static event Action<int> OnRecipeDragStart;
    public static event Action<int, bool> OnRecipeeDragEnd;

    public static Action<byte> onMobMenuDragStart;
    public static Action onMobMenuDragEnd;
    public static Action<int> onUnitOrderComplete;

    public static bool IsUIHidden { get; private set; }

    /// <summary>
    /// Raises OnUIVisibilityChanged only when the visibility really changes.
    /// </summary>
    public static void SetUIVisible(bool _visible)
    {
        if (IsUIHidden == !_visible) return;
        IsUIHidden = !_visible;
        if (OnUIVisibilityChanged != null) OnUIVisibilityChanged(_visible);
    }

    public static void RecipeDragStart(int _recipeId)
    {
        if (OnRecipeDragStart != null) OnRecipeDragStart(_recipeId);
    }

    public static void RecipeDragEnd(int _recipeId, bool _isCanceled)
    {
        if (OnRecipeeDragEnd != null) OnRecipeeDragEnd(_recipeId, _isCanceled);
    }
}
