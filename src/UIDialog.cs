using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds a modal dialog with a title, text, an optional item list and one pooled button per
/// ButtonInfo. Show opens the window through GUIManager and calls Init only if it reports open.
/// ShowQueued defers the same call through the GUIManager queue. A button press clears the pending
/// close actions, runs its own action and then closes. Any other close, such as the close button,
/// runs the actions queued in onClose through OnClose.
/// </summary>
public class UIDialog : WindowBase
{
    public struct ButtonInfo
    {
        public string Text;
        public UnityAction OnPressed;
        public ButtonType Type;
        /// <summary>
        /// When true and OnPressed is set, the action also runs if the dialog closes without any
        /// button being pressed.
        /// </summary>
        public bool CallOnClose;

        public ButtonInfo(string _text, UnityAction _onPressed = null, ButtonType _type = ButtonType.Default, bool _callOnClose = false)
        {
            Text = _text;
            OnPressed = _onPressed;
            Type = _type;
            CallOnClose = _callOnClose;
        }
    }

    public enum ButtonType
    {
        Default,
        Blue,
        Red
    }

    public Text TitleText;
    public Text DialogText;
    public GroupLayoutPool Buttons;
    public GUIList ItemList;

    [SerializeField] private Button closeButton;
    /// <summary>
    /// Indexed by the integer value of ButtonType (Default 0, Blue 1, Red 2), so it needs an entry
    /// for every type that is used.
    /// </summary>
    [HideInInspector] public Sprite[] ButtonSprites;

    /// <summary>
    /// Actions from buttons marked CallOnClose, run by OnClose and cleared by any button press.
    /// </summary>
    private Action onClose;

    void Init(string _title, string _dialog, IList<Item> _items,params ButtonInfo[] _buttons)
    {
        TitleText.text = _title;
        DialogText.text = _dialog;

        ItemList.Clear();
        if (_items != null)
        {
            for (var i = 0; i < _items.Count; i++)
            {
                ItemPrefab item = (ItemPrefab)ItemList.getElement(i);
                item.Init(_items[i]);
            }
        }
        
        Buttons.Clear();
        for(int i = 0; i < _buttons.Length; i++)
        {
            var button = Buttons.getElement(i).GetComponent<UIDialogButton>();
            // The struct is copied into a per-iteration local, so each lambda below captures its
            // own button's info.
            var info = _buttons[i];
            if(info.CallOnClose && info.OnPressed != null)
            {
                onClose += () => { info.OnPressed(); };
            }
            button.Button.onClick.RemoveAllListeners();
            // This is registered first, so the close that follows a button press finds onClose
            // empty and does not also fire the CallOnClose actions.
            button.Button.onClick.AddListener(() =>
            {
                onClose = null;
            });
            if(info.OnPressed != null)
            {
                button.Button.onClick.AddListener(info.OnPressed);
            }
            button.Button.onClick.AddListener(()=> Close());
            button.Image.sprite = ButtonSprites[(int)info.Type];
            button.Text.text = info.Text;
        }
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => Close());
        // Cancels a size refresh still pending from an earlier Init before starting a new one.
        StopAllCoroutines();
        StartCoroutine(RefreshSize());
    }

    IEnumerator RefreshSize()
    {
        // Waits until the end of the frame, then marks the dialog text dirty so it is rebuilt with
        // the new content.
        yield return new WaitForEndOfFrame();
        DialogText.SetAllDirty();
    }

    public override void OnClose()
    {
        // Runs the actions still pending, then clears them so each fires at most once per showing.
        Extensions.Execute(onClose);
        onClose = null;
    }

    public static void Show(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        var window = GUIManager.Instance.OpenWindow<UIDialog>();
        if (window.IsOpened)
            window.Init(_title, _dialog, null, _buttons);
    }

    public static void Show(string _title, string _dialog, IList<Item> _items, params ButtonInfo[] _buttons)
    {
        UIDialog window = GUIManager.Instance.OpenWindow<UIDialog>();
        if (window.IsOpened)
            window.Init(_title, _dialog, _items, _buttons);
    }

    public static void ShowQueued(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        GUIManager.Instance.CallInQueue(() => Show(_title, _dialog, _buttons));
    }

    public static void ShowQueued(string _title, string _dialog, IList<Item> _items, params ButtonInfo[] _buttons)
    {
        GUIManager.Instance.CallInQueue(() => Show(_title, _dialog, _items, _buttons));
    }
}
