/*
 * Countdown window for a wharf entity. Open accepts only an EntityWharf. OnOpen fills the reward
 * list from the wharf's requests, chooses the label text and boost button state from IsTask, and
 * starts a coroutine that updates the progress slider and speed-up cost every frame. Button
 * listeners added on open are removed in OnClose.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIWharf : WindowBase
{
    [SerializeField] private ExpSlider slider;
    [SerializeField] private Text timeLabel;
    [SerializeField] private Text costLabel;
    [SerializeField] private Text textLabel;
    [SerializeField] private Button boostButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private GUIList Tourists;
    [SerializeField] private GUIList Rewards;

    private EntityWharf entityWharf;
    
    public override bool Open(EntityBase _entity)
    {
        
         entityWharf = _entity as EntityWharf;
        
        if (entityWharf == null) return false;
        
        return base.Open(_entity);
    }

    IEnumerator SetTime()
    {
        while(enabled){
        
            if (entityWharf.IsTask)
            {
                // Shows the fraction of the current cooldown that has passed. With CooldownIn 100
                // and 25 left until NextArriveTime, the slider reads (100 - 25) / 100 = 0.75.
                // IsTask selects CooldownIn; otherwise CooldownOut is used.
                slider.value = (entityWharf.CooldownIn - (entityWharf.NextArriveTime - Clocks.time)) / (float) entityWharf.CooldownIn;
            }
            else
            {
                slider.value = (entityWharf.CooldownOut - (entityWharf.NextArriveTime - Clocks.time)) / (float) entityWharf.CooldownOut;
            }
            
            // The cost is recomputed every frame from the time left until NextArriveTime.
            int cost = GamePricing.SpeedUpPrice(entityWharf.NextArriveTime - Clocks.time, QuestType.TIMELY);
            
            costLabel.text = cost.ToString();
            
            yield return null;
        }
    }

    public override void OnOpen()
    {
        // Boost is offered only while IsTask is false.
        if (entityWharf.IsTask)
        {
            boostButton.gameObject.SetActive(false);
        }
        else
        {
            boostButton.gameObject.SetActive(true);
        }

        StartCoroutine(SetTime());
        
        Rewards.Clear();
        Tourists.Clear();
        
        int count = 0;
        
        foreach (EntityPort.Request request in entityWharf.Requests)
        {
            ItemPrefab reward = Rewards.getElement(count++).GetComponent<ItemPrefab>();

            reward.Init(request.Item.id);
        }

        count = 0;
        
        textLabel.text = entityWharf.IsTask ? Language.Get("TIME_TO_ESCAPE") : Language.Get("TIME_TO_ARRIVE");

        closeButton.onClick.AddListener(() => Close());
        
        boostButton.onClick.AddListener(DoBoost);

        base.OnOpen();
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        boostButton.onClick.RemoveAllListeners();
        
        base.OnClose();
    }

    /// <summary>
    /// Closes the window before asking the wharf to speed up.
    /// </summary>
    private void DoBoost()
    {
        Close();
        entityWharf.SpeedUp();
    }
}
