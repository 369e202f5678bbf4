/*
 * Shows the details of one order: the title from its delivery target, the visible rewards, and the
 * needed items with how many the player owns. The send and delete buttons act on the stored quest.
 * The board comes from the static UIOrdersInterface.questManager, so that window must have set it
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class UIOrderDetailPanel : MonoBehaviour
{
    public Text title;

    private EntityBoard questManager
    {
        get { return UIOrdersInterface.questManager; }
    }

    public GUIList rewardList;
    public GUIList needList;
    public Button sendButton;
    public Button deleteButton;

    QuestInfo _currentQuest;

    public Text ReturnText;

    public void SetActive(bool v)
    {
        gameObject.SetActive(v);
    }

    private void Awake()
    {
        sendButton.onClick.AddListener(Send);
        deleteButton.onClick.AddListener(Delete);
    }

    private void Delete()
    {
        // When the board rejects the quest, the order list is reloaded around it. Otherwise a
        // floating message says the quest cannot be skipped.
        if (questManager.TryRejectQuest(_currentQuest))
        {
            UIOrdersInterface.Instance.Refresh(_currentQuest);
        }
        else
        {
            SoaringText.instance.Init(Language.Get("questCantSkip"));
        }
    }

    private void Send()
    {
        // Sending is blocked with a floating message while the board is not available.
        if (!questManager.IsAvailable)
        {
            SoaringText.instance.Init(Language.Get("flyingship_busy"));
            return;
        }

        questManager.TryCompleteQuest(_currentQuest, gameObject);
    }

    public void Init(QuestInfo currentQuest)
    {
        _currentQuest = currentQuest;

        var target = questManager.PossibleTargets.Get(currentQuest.questGiver);

        if (target != null)
        {
            title.text = target.Name;
        }
        else
        {
            title.text = string.Empty;
        }

        rewardList.Clear();
        // Each reward's list index is its position in the quest, so a skipped secret reward does
        // not move the later rewards to a lower index.
        for (int i = 0; i < currentQuest.rewards.Count; i++)
        {
            var reward = currentQuest.rewards[i];
            if (reward.visibility >= QuestRewardVisibility.Secret)
                continue;

            var item = (ItemPrefab)rewardList.getElement(i, true);
            item.Init(reward.Item);
        }

        needList.Clear();
        for (int i = 0; i < currentQuest.tasks.Count; i++)
        {
            var task = currentQuest.tasks[i];
            var item = (MarkedItemPrefab)needList.getElement(i, true);
            // The last argument rises by 0.1 per row; for example, the third task (i = 2) gets
            // 0.3.
            item.Init(task.Data, task.itemCount, Mimenia.SDK.Player.Current.Items.ItemCount(task.itemID), 0.1f + i * 0.1f);
        }

        // When the board is not available, the send button is hidden.
        SetSpeedUpPanelActive(!questManager.IsAvailable);
    }

    /// <summary>
    /// en set to true hides the send button, and false shows it.
    /// </summary>
    private void SetSpeedUpPanelActive(bool en)
    {
        sendButton.gameObject.SetActive(!en);
    }

    IEnumerator Timer()
    {
        SetSpeedUpPanelActive(true);

        while (FlyingShip.instance.ReturnTime > 0)
        {
            int returnTime = (int)(FlyingShip.instance.ReturnTime - Mimenia.SDK.Tools.Clocks.time);
            ReturnText.text = Mimenia.SDK.Tools.Clocks.SecToTime(returnTime);
            yield return null;
        }

        SetSpeedUpPanelActive(false);
    }

}
