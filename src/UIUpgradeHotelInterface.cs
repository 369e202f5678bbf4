/*
 * Hotel upgrade window. Awake wires the close button to Close and the upgrade button to a handler
 * with an empty body, then runs the base setup.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIUpgradeHotelInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button upgradeButton;

    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
        upgradeButton.onClick.AddListener(UpgradeHotel);
        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    private void UpgradeHotel()
    {

    }
}
