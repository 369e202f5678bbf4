/*
 * Draws the circus entity: one box per order, a lion shown once every order is done, and an icon
 * bubble that appears when an order becomes ready to hand in. Boxes are cloned in Awake, bound to
 * orders in OnGenerate and rebound as orders complete. StartRecord and PlayRecord run around each
 * CompleteTask, so the item effects it causes are held back, moved onto the box and then played.
 * Player item updates recheck readiness while the circus is available.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntityCircusView : MonoBehaviour, IEntityView
{
    public EntityCircusBox BoxPrefab;
    public Transform[] BoxPositions;
    [NonSerialized] public EntityCircus Owner;
    private EntityCircusBox[] boxes;
    public Transform LionPositon;
    public GameObject LionPrefab;
    private UnitAppearance lion;
    private bool[] boxesReady;
    private BubbleGroup iconBubble;

    /// <summary>
    /// Each clone is parented to its slot without keeping its world position and then zeroed, so it
    /// sits exactly on the slot. Clones stay hidden until they are bound to an order.
    /// </summary>
    private void Awake()
    {
        BoxPrefab.gameObject.SetActive(false);
        boxes = new EntityCircusBox[BoxPositions.Length];
        for (int i = BoxPositions.Length-1; i >= 0; i--)
        {
            EntityCircusBox newBox = Instantiate(BoxPrefab.gameObject).GetComponent<EntityCircusBox>();
            boxes[i] = newBox;
            newBox.transform.SetParent(BoxPositions[i], false);
            newBox.transform.localPosition = Vector3.zero;
            newBox.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If the entity is not a circus, nothing is subscribed and OnDestroy returns early. The lion
    /// appears half a second later, and CreateLion reruns OnGenerate so the boxes and the lion
    /// match the current orders.
    /// </summary>
    public void Init(EntityBase _base, EntityData _data)
    {
        Owner = _base as EntityCircus;
        if(Owner == null)
            return;
        Owner.OnGenerate += OnGenerate;
        Owner.OnBeforeTaskComplete += StartRecord;
        Owner.OnTaskComplete += PlayRecord;
        
        this.CallTimeout(CreateLion, 0.5f);
        OnGenerate(Owner);
    }

    private void CreateLion()
    {
        lion = Instantiate(LionPrefab).GetComponent<UnitAppearance>();
        lion.transform.SetParent(transform);
        lion.transform.position = LionPositon.position;
        RefreshLion();
        OnGenerate(Owner);
    }

    private void OnDestroy()
    {
        if(Owner == null)
            return;
        Owner.OnGenerate -= OnGenerate;
        Owner.OnBeforeTaskComplete -= StartRecord;
        Owner.OnTaskComplete -= PlayRecord;
        Owner = null;
        iconBubble = null;
        PlayerItems.OnGlobalItemsUpdate -= CheckAvailable;
    }

    /// <summary>
    /// Boxes past the last order are hidden. Resetting boxesReady makes every ready order count as
    /// newly ready in CheckAvailable, so the bubble can reappear. Removing the handler before
    /// adding it keeps a single item-update subscription.
    /// </summary>
    private void OnGenerate(EntityCircus _entityCircus)
    {
        int index = 0;
        foreach (QuestInfo questInfo in _entityCircus.Tasks)
            boxes[index++].Init(questInfo);

        for (; index < boxes.Length; index++)
            boxes[index].Deinit();

        boxesReady = new bool[Owner.Tasks.Length];
        RefreshLion();
        PlayerItems.OnGlobalItemsUpdate -= CheckAvailable;
        PlayerItems.OnGlobalItemsUpdate += CheckAvailable;
        CheckAvailable();
    }

    private void RefreshBubble()
    {
        PlayerItems.OnGlobalItemsUpdate -= CheckAvailable;
        if (Owner.IsAvailable)
        {
            PlayerItems.OnGlobalItemsUpdate += CheckAvailable;
            if(iconBubble != null)
                return;
            iconBubble = Bubbles.ShowCustom(Owner.BubbleNode, new[] {Bubbles.BIconBounded(Owner.EntityData.icon, OnIconTap)});
        }
        else
        {
            HideBubble();
        }
    }

    /// <summary>
    /// Updates for items whose category is None or below do not trigger a recheck.
    /// </summary>
    private void CheckAvailable(int _id, int _i1, GameObject _arg3, StatisticTag _arg4)
    {
        if (ItemDatabase.instance[_id].Category <= ItemCategory.None)
            return;
        CheckAvailable();
    }

    /// <summary>
    /// Only an order turning ready shows the bubble. With flags false, false and orders ready, not
    /// ready, the first flag flips and the bubble shows. A later call with the same readiness
    /// changes nothing, and with no order ready the bubble hides. Completed orders are skipped and
    /// keep their flags.
    /// </summary>
    private void CheckAvailable()
    {
        if (!Owner.IsAvailable)
        {
            PlayerItems.OnGlobalItemsUpdate -= CheckAvailable;
            HideBubble();
            return;
        }

        if (boxesReady.Length != Owner.Tasks.Length)
            boxesReady = new bool[Owner.Tasks.Length];
        bool anyReady = false;
        bool eventHappends = false;
        for (int i = boxesReady.Length-1; i >=0; i--)
        {
            var questInfo = Owner.Tasks[i];
            if(questInfo.state == QuestState.Complete)
                continue;
            bool ready = questInfo.ready;
            anyReady |= ready;
            if (boxesReady[i] == ready)
                continue;
            boxesReady[i] = ready;
            if (ready)
                eventHappends = true;
        } 
        if(eventHappends)
            RefreshBubble();
        else if(!anyReady)
            HideBubble();
    }

    /// <summary>
    /// Centres the camera on the first box whose order is open and ready, at far zoom; if there is
    /// none, it centres on the circus itself at normal zoom.
    /// </summary>
    private void OnIconTap()
    {
        HideBubble();
        for (int i = 0; i < boxes.Length; i++)
        {
            EntityCircusBox box = boxes[i];
            if (box.Quest != null && box.Quest.state != QuestState.Complete && box.Quest.ready)
            {
                GameCamera.instance.Show(box.transform.position);
                GameCamera.instance.Zoom(GameCamera.ZoomLevel.Far);
                return;
            }
        }
        GameCamera.instance.Show(Owner.ViewObjectPosition);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Normal);
    }

    private void HideBubble()
    {
        if(iconBubble == null)
            return;
        Bubbles.Hide(iconBubble);
        iconBubble = null;
    }

    /// <summary>
    /// lion is null until CreateLion runs. Because the animator is set only while the lion is
    /// active, IsReady is only ever set to true.
    /// </summary>
    private void RefreshLion()
    {
        if(lion == null)
            return;
        bool ready = Owner.IsAllComplete;
        lion.gameObject.SetActive(ready);
        if (lion.gameObject.activeSelf)
            lion.Animator.SetBool("IsReady", ready);
    }

    private void StartRecord(EntityCircus _entityCircus, QuestInfo _questInfo)
    {
        Owner.Player.Items.EffectDelayBegin();
    }

    /// <summary>
    /// Redirecting each buffered effect to the box makes the item effects start there. Once all
    /// orders are done, every box is rebound so its IsVisible flag turns off, and then the held
    /// effects play.
    /// </summary>
    private void PlayRecord(EntityCircus _entityCircus, QuestInfo _questInfo)
    {
        PlayerItems.EffectStack stack = Owner.Player.Items.EffectDelayEnd();
        EntityCircusBox findBox = Array.Find(boxes, t => t.Quest == _questInfo);
        if (findBox != null)
        {
            findBox.Init(_questInfo);
            foreach (var onItemUpdate in stack.Stack)
                onItemUpdate.Object = findBox.gameObject;
        }

        if (Owner.IsAllComplete)
        {
            foreach (var box in boxes)
                box.Init(box.Quest);
        }
        RefreshLion();
        HideBubble();
        if(lion != null && lion.gameObject.activeSelf)
            lion.Animator.SetTrigger("ReadyOnce");
        Owner.Player.Items.EffectDelayExecute(stack);
    }

    public void SetBoxVisible(bool _isVisible)
    {
        foreach (EntityCircusBox box in boxes)
            box.SetVisible(_isVisible);
    }

    public EntityCircusBox GetBox(int _i)
    {
        return boxes.Get(_i);
    }
}
