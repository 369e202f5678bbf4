/*
 * Shows one port request as a tappable box. Init sets the animator flags, the request bubble and
 * the reward icon from the request and the owning port's ship state. Load and OnLoad both go back
 * through Init. A tap pays for an unfinished request, or selects the port's map object once the
 * request is complete. Owner must be set before Init, Load or a tap, because each of them reads
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class BoatBoxes : MonoBehaviour, IEventSystemHandler, IClickable
{
	public BoatBubble bubble;

	public SpriteRenderer rewardImage;
	public Animator MyAnimator;
	[NonSerialized]
	public EntityPort.Request TargetRequest;
    public Action<EntityPort.Request> OnComplete;

	public EntityPort Owner
    {
        get;
        set;
    }

	void IClickable.OnTap()
	{
		// Taps do nothing unless the current player is also the active player.
		if (Mimenia.SDK.Player.Current != Mimenia.SDK.Player.Active)
		{
			return;
		}
		if (TargetRequest == null)
		{
			return;
		}
		if (!TargetRequest.IsComplete)
		{
			Pay();
		}
		else
		{
            Owner.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>().OnObjectSelect();
		}
	}

	private void Pay()
	{
		// The delegate handed to Payment.Pay marks the request complete, redraws the box through
		// Init so the bubble hides and the loaded state shows, and then raises OnComplete.
		Payment.Pay(TargetRequest.Item, Mimenia.SDK.Plugins.StatisticTag.BOAT, delegate
		{
			TargetRequest.IsComplete = true;
			Init(TargetRequest);
			if (OnComplete != null)
            {
                OnComplete(TargetRequest);
            }
		}, null, Owner.ViewGameObject);
	}

	public void Init(EntityPort.Request _request)
	{
		TargetRequest = _request;
        // A ship that has been sent but not yet collected means the request's reward is already on
        // its way.
        var alreadyPurchased = !Owner.IsCollected && Owner.IsSent;
        // The box hides when there is no request, no ship, or an unavailable ship. It also hides
        // when the ship is out but this request was never completed.
        if (_request == null || Owner.Ship == null || !Owner.Ship.available || alreadyPurchased && !_request.IsComplete)
        {
            Hide();
            return;
        }
        MyAnimator.SetBool("IsLoaded", TargetRequest.IsComplete && !alreadyPurchased);
        MyAnimator.SetBool("GotReward", alreadyPurchased);
        if (!TargetRequest.IsComplete)
        {
            bubble.Init(_request.Item);
        }
        else
        {
            bubble.Active = false;
        }
        if (rewardImage != null)
        {
            rewardImage.enabled = true;
			// The first Tool reward supplies the icon; otherwise the first reward's icon is used.
			Mimenia.SDK.Items.Item rewardTool = _request.Rewards.ToList().Find((x) => x.Category == Mimenia.SDK.Items.ItemCategory.Tool);
            rewardImage.sprite = rewardTool != null ? rewardTool.Data.icon : _request.Rewards[0].Data.icon;
        }
	}

	public void OnLoad()
	{
		// Redraws only after a request has been assigned, so an unused box keeps its current look.
		if (TargetRequest != null)
		{
			Init(TargetRequest);
		}
	}

    public void Load()
    {
        // Hides the box when there is no request or the port is unavailable; otherwise makes it
        // visible and redraws it.
        if (TargetRequest == null || !Owner.IsAvailible)
        {
            MyAnimator.SetBool("IsVisible", false);
            return;
        }
        MyAnimator.SetBool("IsVisible", true);
        Init(TargetRequest);
    }

	public void Hide()
	{
		MyAnimator.SetBool("IsVisible", false);
	}
}
