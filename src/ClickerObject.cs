using System;
using Mimenia.SDK;

/// <summary>
/// A tappable object on the map, such as a mob or a gift; the windows that show one as a model
/// switch it off. A tap collects it: it goes in a puff and tells OnCollectThis. In another player's
/// town only one that is ClickableForOtherPlayer answers.
/// </summary>
public class ClickerObject : ClickerObjectBase, IClickable
{
    public bool ClickableForOtherPlayer;

    public event Action OnCollectThis;

    public void OnTap()
    {
        if (!enabled || !ClickableForOtherPlayer && Player.Active != null && !Player.Active.IsCurrent())
            return;

        enabled = false;
        PlayPuff(transform.position);
        OnCollectThis.Execute();
        Destroy(gameObject);
    }
}
