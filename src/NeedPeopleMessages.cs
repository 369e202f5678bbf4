/*
 * Popup with two variants, chosen by Show: one opens the shop on its building category with the
 * work-people texts, the other on its special category with the max-people texts. Show closes any
 * shop window, then asks the main interface to wait half a second and until nothing blocks, and
 * only then does the chosen Init open the shop and this window together.
 */
using Mimenia.PoolingSystem;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

public class NeedPeopleMessages : WindowBase
{
    [SerializeField] private UnityEngine.UI.Button closeButton;
    [SerializeField] private UnityEngine.UI.Button okButton;
    [SerializeField] private UnityEngine.UI.Text titleText;
    [SerializeField] private UnityEngine.UI.Text desText;
    [SerializeField] private UnityEngine.UI.Image peopleImage;
    [SerializeField] private UnityEngine.UI.Image houseImage;
    /// <summary>
    /// Index 0 is used by InitMax and index 1 by InitWork.
    /// </summary>
    [SerializeField] private Sprite[] houseSprite = new Sprite[2];

    private const string MaxPeopleTitleLocale = "maxPeopleLocale";
    private const string MaxPeopleTextLocale = "maxPeopleTextLocale";
    private const string WorkPeopleTitleLocale = "workPeopleLocale";
    private const string WorkPeopleTextLocale = "workPeopleTextLocale";

    /// <summary>
    /// Set in Awake, so it refers to the last instance awakened.
    /// </summary>
    public static NeedPeopleMessages Instance { get; set; }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public void InitWork()
    {
        ShopWindow.Show(EntityCategory.Building);
        Open();
        titleText.text = Language.Get(WorkPeopleTitleLocale);
        desText.text = Language.Get(WorkPeopleTextLocale);
        peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.People);
        houseImage.sprite = houseSprite[1];
    }

    public void InitMax()
    {
        ShopWindow.Show(EntityCategory.Special);
        Open();
        titleText.text = Language.Get(MaxPeopleTitleLocale);
        desText.text = Language.Get(MaxPeopleTextLocale);
        peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople);
        houseImage.sprite = houseSprite[0];
    }

    public void Show(bool max)
    {
        WindowBase.Close<ShopWindow>();
        if (max)
        {
            UIMainInterface.MainInterface.WaitCloseWindows(InitMax, 0.5f);
        }
        else
        {
            UIMainInterface.MainInterface.WaitCloseWindows(InitWork, 0.5f);
        }
    }

    /// <summary>
    /// Listeners are added on each open and removed on close so they do not pile up over repeated
    /// openings; RemoveAllListeners also drops any other listeners on those two buttons.
    /// </summary>
    public override void OnOpen()
    {
        okButton.onClick.AddListener(delegate { Close(); });
        closeButton.onClick.AddListener(delegate { Close(); });
        base.OnOpen();
    }

    public override void OnClose()
    {
        okButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        base.OnClose();
    }
}
