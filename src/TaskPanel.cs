/*
 * Drives the panel for one building's job queue: the current job's icon, count, timer and speed-up
 * price, then one slot per waiting job, empty slots, and a buy-slot entry when another slot can be
 * bought. Init rebuilds everything from the job data and keeps that data, so Refresh, the speed-up
 * payment callback and slot purchases can rebuild the panel after the data changes. A one-second
 * coroutine and a static price-change event both go through SetTimer, which rewrites the price
 * text only when the price changes. Open must run before Close, because Open adds the speed-up
 * click listener and Close removes it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TaskPanel : MonoBehaviour
{
    public Button SpeedUpButton;
    public Text titleText;
    public Image CurrentJobImage;
    public Text CurrentJobCountText;
    public Text TimerText;
    public Text EmptyText;
    public Text boostPrice;
    public GUIList SlotItemsList;
    public Image SpeedupPriceIcon;

    private ComponentJobQueueData _jobData;

    /// <summary>
    /// Holds the last price shown so SetTimer can skip rewriting unchanged text; -1 makes the next
    /// call write the text, as long as no price is ever -1.
    /// </summary>
    private int lastPrice = -1;

    public void Refresh()
    {
        if (_jobData != null)
            Init(_jobData);
    }

    public void Init(ComponentJobQueueData jobData)
    {
        SlotItemsList.Clear();

        _jobData = jobData;

        // One queue slot belongs to the running job, so this counts only the waiting-job slots in
        // the list. For example, GetQueueSlots() of 4 gives 3 list entries.
        int queueSlots = jobData.GetQueueSlots() - 1;

        EntityJob currentJob = jobData.GetCurrentJob();

        if (currentJob != null)
        {
            SpeedUpButton.gameObject.SetActive(true);
            CurrentJobImage.enabled = true;
            EmptyText.enabled = false;
            CurrentJobImage.sprite = ItemDatabase.instance[currentJob.ID].icon;

            var count = currentJob.Count;

            if (count > 1)
            {
                CurrentJobCountText.enabled = true;
                CurrentJobCountText.text = "x" + count;
            }
            else
            {
                CurrentJobCountText.enabled = false;
            }

            var num = 0;

            // Copies the jobs so that removing the head does not touch the job data. The head is
            // removed so the list starts with the job after it.
            var queue = new Queue<EntityJob>(jobData.GetJobs());
            queue.Dequeue();

            foreach (var job in queue)
            {
                ((TaskItem)SlotItemsList.getElement(num, true)).Init(job.AsItem.icon);
                ++num;
            }
            // Pads the rest of the waiting slots with entries that have no icon, so the list
            // always has queueSlots entries.
            if (num < queueSlots)
            {
                for (; num < queueSlots; ++num)
                {
                    ((TaskItem)SlotItemsList.getElement(num, true)).Init((Sprite)null);
                }
            }
            if (gameObject.activeInHierarchy && _jobData != null)
                StartCoroutine(UpdateTimer());
            else
                StopCoroutine(UpdateTimer());
        }
        else
        {
            SpeedUpButton.gameObject.SetActive(false);
            CurrentJobImage.enabled = false;
            EmptyText.enabled = true;
            CurrentJobCountText.enabled = false;
            TimerText.enabled = false;
            // With no current job, every waiting slot is shown empty.
            for (int i = 0; i < queueSlots; i++)
            {
                ((TaskItem)SlotItemsList.getElement(i, true)).Init((Sprite)null);
            }
        }

        titleText.text = jobData.Entity.EntityData.name.Localize();

        // queueSlots + 2 equals GetQueueSlots() + 1, the same slot that InitSlotUp prices. A
        // positive price means another slot can be bought.
        var addSlot = _jobData.SlotPrice(queueSlots + 2) > 0;
        if (addSlot)
            InitSlotUp();
    }

    private void SpeedUp()
    {
        // Charges the speed-up price in gems. Only when the payment succeeds does the callback
        // finish the current job and rebuild the panel.
        Payment.Pay(
            new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(_jobData)),
            StatisticTag.JOB_SPEED_UP,
            () =>
            {
                _jobData.DoCurrentJob();
                Refresh();
            },
            null, _jobData.Entity.ViewGameObject);
    }

    private void BuySlot()
    {
        // If the slot purchase fails, the bank page opens instead of the panel refreshing.
        if (_jobData.SlotPurchase())
            Refresh();
        else
            UIBank.ShowPage(ItemDatabase.instance.bankCurrencyId, StatisticTag.SLOTBUY);
    }

    private void InitSlotUp()
    {
        // The buy-slot button goes at index GetQueueSlots() - 1, right after the waiting-job entries.
        int slot = _jobData.GetQueueSlots() + 1;
        var cost = _jobData.SlotPrice(slot);
        var element = (TaskItem)SlotItemsList.getElement(slot - 2, true);
        element.Init(BuySlot, cost);
    }

    private void SetTimer()
    {
        // Reads the current job without a null check, so callers must make sure a job exists, as
        // UpdateTimer and RefreshTimer do.
        float timer = _jobData.GetCurrentJob().Timer;
        if (timer > 0f)
        {
            TimerText.text = Clocks.SecToTime(timer);
        }
        else
        {
            TimerText.enabled = false;
        }

        var price = GamePricing.SpeedUpPrice(_jobData);

        if (price != lastPrice)
        {
            // A price of zero or less hides the gem icon and shows the localized "free" text.
            if (price > 0)
            {
                SpeedupPriceIcon.gameObject.SetActive(true);
                boostPrice.text = price.ToString();
            }
            else
            {
                SpeedupPriceIcon.gameObject.SetActive(false);
                boostPrice.text = Language.Get("free");
            }
        }

        lastPrice = price;
    }
    
    /// <summary>
    /// Shows the time and price at once, then updates them once a second until the job data has no
    /// current job, and then hides the timer text.
    /// </summary>
    private IEnumerator UpdateTimer()
    {
        var sec = new WaitForSeconds(1f);
        SetTimer();
        TimerText.enabled = true;
        while (_jobData.GetCurrentJob() != null)
        {
            SetTimer();
            yield return sec;
        }

        TimerText.enabled = false;
    }

    void OnEnable()
    {
        // Subscribes only while enabled, so a price change does not update a disabled panel.
        GamePricing.PriceCalculationModified += RefreshTimer;
    }

    void OnDisable()
    {
        GamePricing.PriceCalculationModified -= RefreshTimer;
    }

    void RefreshTimer()
    {
        // Guards SetTimer, which reads the current job without checking for null.
        if(_jobData != null && _jobData.GotJob())
        {
            SetTimer();
        }
    }

    public void Open()
    {
        // Resets the cached price so the next SetTimer writes the price text again.
        lastPrice = -1;
        SpeedUpButton.onClick.AddListener(SpeedUp);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        // Removes the listener that Open added, so repeated Open calls do not stack several
        // SpeedUp handlers.
        SpeedUpButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }
}
