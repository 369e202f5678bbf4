/*
 * Window listing the orders of one board entity. Open stores the board in the static questManager,
 * which the detail panel and progress bar read, and subscribes to the board's task events until
 * OnClose. Load creates the rows one at a time over AnimationTime, raises OnAllItemsLoad, and then
 * selects an order. Selecting shows either the detail panel or the timer panel, depending on
 * whether the order's time has run out. The selected index is kept so that a task regeneration
 * reloads the list around the same quest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;

public class UIOrdersInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private GUIList orderList;

    [SerializeField]
    private UIQuestProgressBar timerPanel;
    public UIOrderDetailPanel detailPanel;

    public static UIOrdersInterface Instance;

    public static EntityBoard questManager { get; private set; }

    static QuestInfo[] questList { get { return questManager.Tasks; } }

    public static event Action OnAllItemsLoad;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
        closeButton.onClick.AddListener(Close);
    }

    /// <summary>
    /// The window does not open if the player's level is too low, in which case the required level
    /// is shown. It also does not open when TakeRewards returns true.
    /// </summary>
    protected override bool TryOpen()
    {
        int levelReq = questManager.RequiredLevel;
        if (Player.Current.level < levelReq)
        {
            SoaringText.instance.Init(levelReq);
            return false;
        }

        return !questManager.TakeRewards();
    }

    public override bool Open(EntityBase _entity)
    {
        // Any entity that is not an EntityBoard makes Open fail, and in that case questManager
        // becomes null.
        questManager = _entity as EntityBoard;

        if (questManager == null)
        {
            return false;
        }

        if (Open())
        {
            // Subscribes only after a successful open. OnClose removes these handlers.
            questManager.OnGenerateTasks += Refresh;
            questManager.OnQuestComplete += Refresh;

            return true;
        }

        return false;
    }

    public override void OnOpen()
    {
        StartCoroutine(Load(-1));
        base.OnOpen();
    }

    public override void OnClose()
    {
        if (questManager != null)
        {
            questManager.OnGenerateTasks -= Refresh;
            questManager.OnQuestComplete -= Refresh;
        }

        timerPanel.SetActive(false);
        detailPanel.SetActive(false);

        orderList.Clear();

        base.OnClose();
    }

    /// <summary>
    /// A quest completion closes the window instead of reloading it.
    /// </summary>
    void Refresh(EntityBoard _entityBoard, QuestInfo _questInfo)
    {
        Close();
    }
    void Refresh(EntityBoard _entityBoard)
    {
        Refresh(questList.Get(selected));
    }

    public void Refresh(QuestInfo questInfo)
    {
        // Clearing selected lets SelectOrder accept the same index again after the reload.
        selected = -1;

        int _index = questList.IndexOf(questInfo);

        StartCoroutine(Load(_index));
    }

    void LoadAll()
    {
        isLoading = false;

        OnAllItemsLoad.Execute();
    }

    IEnumerator Load(int currentIndex)
    {
        isLoading = true;

        orderList.Clear();
        for (var i = 0; i < questList.Length; i++)
        {
            var item = (UIOrderItem)orderList.getElement(i, true);
            QuestInfo quest = questList.Get(i);
            EntityBoard.DeliveryTarget target = questManager.PossibleTargets.Get(quest.questGiver);
            if (target != null)
            {
                item.Set(quest, target.Name, i);
            }
            else
            {
                item.Set(quest, string.Empty, i);
            }

            // Spreads the rows over AnimationTime. For example, 0.5 seconds and 5 quests give a
            // wait of 0.1 seconds per row. With no quests the loop never runs, so the division is
            // never made.
            yield return new WaitForSeconds(AnimationTime / questList.Length);
        }

        LoadAll();

        SelectOrder(currentIndex);
    }

    /// <summary>
    /// Picks the first ready order whose time has run out. Failing that, it picks the first order
    /// whose time has run out, and failing that, index 0. For example, times [50, 0, 0] with the
    /// last order ready give 2.
    /// </summary>
    int CurrentOrder()
    {
        var currentIndex = -1;

        for (var i = 0; i < questList.Length; i++)
        {
            var order = questList[i];
            if (order.time > 0)
                continue;

            if (currentIndex == -1)
                currentIndex = i;

            if (order.ready)
            {
                return i;
            }
        }

        return currentIndex >= 0 ? currentIndex : 0;
    }

    void SetAnimation(int index)
    {
        for (var i = 0; i < orderList.count; i++)
        {
            ((UIOrderItem)orderList[i]).SetAnimation(i == index);
        }
    }


    public void SelectOrder(QuestInfo _quest)
    {
        SelectOrder(questList.IndexOf(_quest));
    }

    int selected = -1;

    public void SelectOrder(int index)
    {
        // A negative index, as Load(-1) passes on open, falls back to CurrentOrder.
        if (index < 0)
            index = CurrentOrder();

        if (index == selected && !questList.IsInRange(index))
            return;

        var currentQuest = questList.Get(index);
        // A null quest leaves selected and both panels unchanged.
        if (currentQuest == null)
            return;

        selected = index;

        bool showDetail = currentQuest.time <= 0;

        if (showDetail)
        {
            ShowDetail(currentQuest);
        }
        else
        {
            ShowTimer(currentQuest, index);
        }

        SetAnimation(index);
    }

    void ShowDetail(QuestInfo currentQuest)
    {
        timerPanel.SetActive(false);
        detailPanel.SetActive(true);

        detailPanel.Init(currentQuest);
    }

    void ShowTimer(QuestInfo currentQuest, int index)
    {
        timerPanel.SetActive(true);
        detailPanel.SetActive(false);

        timerPanel.Init(currentQuest, index);
    }
}
