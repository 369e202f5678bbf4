/*
 * Visual side of the delivery station. Init binds to an EntityDelivery, gives it this view's
 * helicopter as its Vehicle, and subscribes to its events. A gift shows while a reward can be
 * taken, and an optional text shows the number of ready orders. Taking the reward grants coins and
 * experience and plays a gift-opening sequence. OnDestroy removes the subscriptions.
 */
using System.Collections;
using UnityEngine;
using Mimenia.SDK.Entities;


public class EntityDeliveryView : MonoBehaviour, IEntityView {

    EntityDelivery Owner;

    [SerializeField]
    private TextMesh orderCountText;

    [SerializeField] private Present reward;

    [SerializeField] private Helicopter helicopter;

    private void Awake()
    {
        // The gift stays hidden until a return or a player load shows it, and then only when a
        // reward is available.
        reward.gameObject.SetActive(false);
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        Owner = _base as EntityDelivery;
        if (Owner != null)
        {
            Owner.OnTakeReward += OnTakeReward;
            Owner.OnReturn += UpdateReward;
            if (orderCountText != null)
            {
                // Subscribed only when the text exists. The unconditional removal in OnDestroy has
                // no effect when the handler was never added.
                Owner.OnOrderCountChange += RefreshOrderText;
            }
            Owner.Vehicle = helicopter;
            Mimenia.SDK.Player.OnAfterLoaded += Player_OnAfterLoaded;
        }
    }

    private void Player_OnAfterLoaded(Mimenia.SDK.Player player, bool isFirstLoad)
    {
        if (player.IsCurrent())
        {
            UpdateReward();
        }
    }

    public void RefreshOrderText(int readyQuestCount)
    {
        // A count of zero clears the text instead of showing "0".
        orderCountText.text = readyQuestCount != 0 ? readyQuestCount.ToString() : string.Empty;
    }

    private void OnDestroy()
    {
        if (Owner == null)
        {
            return;
        }
        Owner.OnTakeReward -= OnTakeReward;
        Owner.OnReturn -= UpdateReward;
        Owner.OnOrderCountChange -= RefreshOrderText;
        Mimenia.SDK.Player.OnAfterLoaded -= Player_OnAfterLoaded;
    }

    void UpdateReward()
    {
        reward.gameObject.SetActive(Owner.CanTakeReward);
    }

    /// <summary>
    /// Runs from TakeCarReward while ActiveCarQuest is still set. Coins drop from the gift object,
    /// and experience is added in the normal way.
    /// </summary>
    void OnTakeReward()
    {
        var items = Mimenia.SDK.Player.Current.Items;

        items.AddItems(new System.Collections.Generic.List<Mimenia.SDK.Items.Item>() { new Mimenia.SDK.Items.Item(Mimenia.SDK.Player.Current.Items.Coins.id, Owner.ActiveCarQuest.GetCoinReward()) },
            reward != null ? reward.gameObject : null, Mimenia.SDK.Plugins.StatisticTag.RECIPE, Mimenia.SDK.Items.ProcessMethod.NoCheck, Mimenia.SDK.Items.DisplayType.Drop);

        items.AddItems(new System.Collections.Generic.List<Mimenia.SDK.Items.Item>() { new Mimenia.SDK.Items.Item(Mimenia.SDK.Player.Current.Items.Experience.id, Owner.ActiveCarQuest.GetExpReward()) },
            reward != null ? reward.gameObject : null, Mimenia.SDK.Plugins.StatisticTag.RECIPE, Mimenia.SDK.Items.ProcessMethod.NoCheck, Mimenia.SDK.Items.DisplayType.Normal);

        StartCoroutine(PlayCollectAnimation());
    }

    /// <summary>
    /// One effect stack is prepared. Confetti plays after 0.4 s, and the gift starts opening 0.3 s
    /// later.
    /// </summary>
    IEnumerator PlayCollectAnimation() {
        Mimenia.SDK.Items.PlayerItems.EffectStack[] customStacks = new Mimenia.SDK.Items.PlayerItems.EffectStack[1];

        int i = customStacks.Length - 1;
        while (i >= 0) {
            customStacks[i] = new Mimenia.SDK.Items.PlayerItems.EffectStack();
            i--;
        }

        i = 0;
        yield return new WaitForSeconds(0.4f);
        ClickerObjectBase.PlayPuff(reward.transform.position, "Confetti");
        yield return new WaitForSeconds(0.3f);
        StartCoroutine(TakePresent(reward, customStacks[i]));

        yield return new WaitForSeconds(0.2f);
    }

    IEnumerator TakePresent(Present _present, Mimenia.SDK.Items.PlayerItems.EffectStack _stack)
    {
        // OpenUp returns null for an inactive gift, and yielding null waits only one frame.
        yield return _present.OpenUp();
        Mimenia.SDK.Player.Current.Items.EffectDelayExecute(_stack);

        yield return new WaitForSeconds(1);
        // After a one-second pause the gift squashes and stretches for 0.5 s, then a puff plays
        // and the gift is hidden.
        TweenScaleMulti.Begin(_present.gameObject, 0.5f, _present.transform.localScale, Vector3.one, new Vector3(1.2f, 0.9f, 1.2f), new Vector3(1.15f, 0.95f, 1.15f), new Vector3(1.1f, 1.1f, 1.1f), Vector3.one);
        yield return new WaitForSeconds(0.5f);

        ClickerObjectBase.PlayPuff(_present.transform.position, "Puff");
        _present.gameObject.SetActive(false);
    }
}
