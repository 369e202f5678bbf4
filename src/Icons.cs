using UnityEngine;

/// <summary>
/// Icons the scripts show by name; each is the sprite "Icons/&lt;name&gt;".
/// </summary>
public enum Icons { hand, handPoint, wip }

public static class IconsExtensions
{
    public static Sprite GetSprite(this Icons _icon)
    {
        return Resources.Load<Sprite>("Icons/" + _icon);
    }
}
