/*
 * Window type whose Awake only runs the base WindowBase setup.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UITouristInShopInterface : WindowBase
{
    protected override void Awake()
    {
        base.Awake();
    }
}
