/*
 * Example window that closes from one button and logs from another; its open and close hooks do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class SampleWindow : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button someButton;

    protected override void Awake()
    {
        // Base setup runs before the buttons are wired.
        base.Awake();
        closeButton.onClick.AddListener(Close);
        someButton.onClick.AddListener(ButtonClick);
    }

    private void ButtonClick()
    {
        Debug.Log("Button click!");
    }

    public override void OnOpen()
    {
    }

    public override void OnClose()
    {
    }
}
