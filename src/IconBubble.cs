using System;
using UnityEngine;

/// <summary>
/// A bubble showing one picture; a tap on it runs onClick (or the owner's OnTap).
/// </summary>
public class IconBubble : BubbleButton
{
    public SpriteRenderer icon;

    public void Set(Sprite _sprite, Action _onClick = null)
    {
        icon.sprite = _sprite;
        onClick = _onClick;
    }

    public Sprite GetSprite()
    {
        return icon.sprite;
    }
}
