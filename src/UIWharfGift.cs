/*
 * Reward window for a wharf entity. It accepts only an EntityWharf, lists one reward slot per
 * request item when opened, and wires the take button to the wharf's TakeRewards and the close
 * button to Close.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIWharfGift : WindowBase
{
    
    [SerializeField] private GUIList Rewards;
    [SerializeField] private Button takeButton;
    [SerializeField] private Button closeButton;
    
    private EntityWharf entityWharf;

    public override bool Open(EntityBase _entity)
    {
        entityWharf = _entity as EntityWharf;
        
        if (entityWharf == null) return false;
        
        return base.Open(_entity);
    }
    
    public override void OnOpen()
    {
        base.OnOpen();

        Rewards.Clear();
        
        int count = 0;
        
        // count gives each request its own list element, starting from the first.
        foreach (EntityPort.Request request in entityWharf.Requests)
        {
            ItemPrefab reward = Rewards.getElement(count++).GetComponent<ItemPrefab>();

            reward.Init(request.Item.id);
        }
        
        // These listeners are added on each open, so the previous ones are removed first.
        closeButton.onClick.RemoveListener(Close);
        takeButton.onClick.RemoveListener(TakeReward);
        closeButton.onClick.AddListener(Close);
        takeButton.onClick.AddListener(TakeReward);
    }
    
    /// <summary>
    /// Only claims the rewards; the window is not closed here.
    /// </summary>
    private void TakeReward()
    {
        entityWharf.TakeRewards();
    }
}
