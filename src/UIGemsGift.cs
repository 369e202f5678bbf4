/*
 * Popup that shows one reward item and, on closing, runs a close callback and then a stored
 * item-effect stack. PlayEffects detaches each stack entry's object, hands the stack to delayed
 * execution and clears the field, so a stack is passed on only once.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Items;
using Mimenia.SDK;
using static Mimenia.SDK.Items.PlayerItems;

public class UIGemsGift : WindowBase {

    [SerializeField] private GUIList Rewards;

    [SerializeField] private Button takeButton;
    [SerializeField] private Button closeButton;

    [SerializeField] private Text title;

    private const string defaultTag = "gift_default_title";

    private EffectStack effectStack = null;

    private event Action onCloseAction;

    public void Init(Item _reward, string _tag = "", EffectStack _effectStack = null, Action _onClose = null) {
        Rewards.Clear();
        Rewards.getElement(0, true).GetComponent<ItemPrefab>().Init(_reward);

        // Runs before the new stack is stored, so it flushes a stack left by an earlier Init
        // rather than the one just passed.
        PlayEffects();

        effectStack = _effectStack;
        // An empty or null tag falls back to the default title key; either way the key is
        // localized.
        title.text = string.IsNullOrEmpty(_tag) ? defaultTag.Localize() : _tag.Localize();
        onCloseAction = _onClose;
        Open();
    }

    public override void OnOpen() {
        // Listeners are added here and removed in OnClose, so repeated opens do not pile up
        // handlers.
        takeButton.onClick.AddListener(() => Close());
        closeButton.onClick.AddListener(() => Close());
        base.OnOpen();
    }

    public override void OnClose() {
        takeButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        onCloseAction.Execute();
        onCloseAction = null;
        PlayEffects();
        base.OnClose();
    }

    private void PlayEffects() {
        if (effectStack != null) {
            foreach (OnItemUpdateStack stack in effectStack.Stack)
                stack.Object = null;
            Player.Current.Items.EffectDelayExecute(effectStack);
            effectStack = null;
        }
    }

}
