/*
 * One clickable row in the order list. Set shows the row's active or inactive look and, for active
 * orders, a check mark, a pin and the visible rewards. A click passes the row's index to
 * UIOrdersInterface.SelectOrder.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class UIOrderItem : GUIItem, IPointerClickHandler
{
    [SerializeField]
    private GameObject activeFold;
    [SerializeField]
    private GameObject inactiveFold;
    [SerializeField]
    private GameObject checkMark;
    [SerializeField]
    private GUIList rewardList;
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private ImageToggle pin;

    public void Set(QuestInfo quest, string title, int _index)
    {
        // An order is active once its time has run out (time of 0 or less). A null quest counts as
        // inactive, and because of && the later quest.ready read is never reached for it.
        bool active = quest != null && quest.time <= 0;
        activeFold.SetActive(active);
        inactiveFold.SetActive(!active);
        pin.Active = active && quest.ready;
        index = _index;
        if (active)
        {
            checkMark.SetActive(quest.ready);

            rewardList.Clear();

            // A running counter is used here, unlike the loop index in UIOrderDetailPanel, so the
            // shown rewards fill consecutive slots.
            var num3 = 0;

            foreach (var reward in quest.rewards)
            {
                if (reward.visibility >= QuestRewardVisibility.Secret)
                    continue;

                var element = (ItemPrefab)rewardList.getElement(num3++, true);
                var item = reward.Item;
                element.Init(item);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        UIOrdersInterface.Instance.SelectOrder(index);
    }

    public void SetAnimation(bool active)
    {
        // Plays the clip named "Play" for the selected row and "Stop" for every other row.
        anim.Play(active ? "Play" : "Stop");
    }
}
