/*
 * Timer panel for an order that is still waiting. It shows the remaining time, a slider of elapsed
 * time and the speed-up price, and updates them every second until the time runs out. The speed-up
 * button forwards to the board's SpeedUp for the stored quest.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIQuestProgressBar : MonoBehaviour
{
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private MainSlider slider;

    [SerializeField]
    private Button speedUpButton;

    private QuestInfo questInfo;
    private float max;
    private long delta;
    private int myIndex = -1;

    private EntityBoard questManager
    {
        get { return UIOrdersInterface.questManager; }
    }

    public void Init(QuestInfo questInfo, int index)
    {
        this.questInfo = questInfo;
        myIndex = index;
        
        // The remaining time at Init becomes the full length of the slider.
        max = this.questInfo.time - Clocks.time;

        SetProgress(questInfo.time);

        // Clears earlier listeners so repeated Init calls leave only one SpeedUp handler.
        speedUpButton.onClick.RemoveAllListeners();
        speedUpButton.onClick.AddListener(SpeedUp);

        StopCoroutine(UpdateProgress());
        StartCoroutine(UpdateProgress());
    }

    void SpeedUp()
    {
        questManager.SpeedUp(questInfo);
    }

    void SetProgress(long _seconds)
    {
        delta = _seconds - Clocks.time;
        timeText.text = Clocks.SecToTime(delta);

        // Fraction of the wait already passed. For example, with max 100 and 70 seconds left, the
        // slider reads 30 / 100 = 0.3.
        slider.value = (max - delta) / max;

        if (questInfo != null)
        {
            // The price is calculated from the whole seconds left, as a Bundle quest.
            priceText.text = GamePricing.SpeedUpPrice((int)(questInfo.time - Clocks.time), Mimenia.SDK.Quests.QuestType.Bundle).ToString();
        }
    }

    IEnumerator UpdateProgress()
    {
        // Stops once the remaining time reaches zero.
        while (delta > 0)
        {
            yield return new WaitForSeconds(1);

            SetProgress(questInfo.time);
        }
    }

    public void SetActive(bool v)
    {
        gameObject.SetActive(v);
    }
}
