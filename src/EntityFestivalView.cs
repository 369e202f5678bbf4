/*
 * Keeps a festival entity's visuals in step with its job queue. On job start the animators play a
 * state and empty sprite slots are filled with icons of the items being sold; on job end the slots
 * are cleared and a reward bubble may appear. Init subscribes to the job and reward events and
 * replays the current state, and OnDestroy removes those subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityFestivalView : MonoBehaviour, IEntityView
{
    public Animator[] Animators;
    public SpriteRenderer[] Images;
    public Sprite BubbleIcon;

    private EntityFestival fest;
    private Mimenia.SDK.Entities.ComponentJobQueueData job;

    private void Reset()
    {
        this.Animators = this.GetComponentsInChildren<Animator>(true);
        // Only renderers without a sprite become item slots, so sprites already assigned are left
        // alone.
        this.Images = System.Array.FindAll(this.GetComponentsInChildren<SpriteRenderer>(true), t => t.sprite == null);
    }

    public void Init(Mimenia.SDK.Entities.EntityBase _base, EntityData _data)
    {
        this.fest = _base as EntityFestival;
        if (this.fest == null)
            return;
        this.job = this.fest.GetData<Mimenia.SDK.Entities.ComponentJobQueueData>();
        this.job.OnProduceBegin += OnBegin;
        this.job.OnProduceFinish += OnEnd;
        this.fest.OnRewardTaken += OnReward;

        // The initial sync uses the "on" and "off" states, while the job events use "start" and
        // "end".
        if (this.job.GotJob())
            OnBegin("on");
        else
            OnEnd("off");
    }

    private void OnDestroy()
    {
        if (this.job != null)
        {
            this.job.OnProduceBegin -= OnBegin;
            this.job.OnProduceFinish -= OnEnd;
            this.job = null;
        }

        if (this.fest != null)
        {
            this.fest.OnRewardTaken -= OnReward;
            this.fest = null;
        }
    }

    private void PlayAnim(string _animName)
    {
        foreach (var animator in this.Animators)
        {
            animator.Play(_animName);
        }
    }

    private void OnBegin(string _animationName)
    {
        this.PlayAnim(_animationName);

        if(FestivalManager.Instance.ItemsSelling.Count == 0)
        {
            for(int i = this.Images.Length - 1; i >= 0; --i)
            {
                this.Images[i].sprite = null;
            }
        }
        else
        {
            // Draws items without repeats and refills from the full list whenever it empties: with
            // 3 items and 5 slots, the first 3 slots get distinct items and the last 2 get a
            // distinct pair from a fresh copy.
            var leftItems = new List<ItemData>(FestivalManager.Instance.ItemsSelling.Count);
            for (int i = this.Images.Length - 1; i >= 0; --i)
            {
                if(leftItems.Count == 0)
                        leftItems.AddRange(FestivalManager.Instance.ItemsSelling);
                var rnd = UnityEngine.Random.Range(0, leftItems.Count);
                var item = leftItems[rnd];
                leftItems.RemoveAt(rnd);

                this.Images[i].sprite = item.icon;
            }
        }
    }

    private void OnEnd(string _animationName)
    {
        this.PlayAnim(_animationName);

        for (int i = this.Images.Length - 1; i >= 0; --i)
        {
            this.Images[i].sprite = null;
        }

        if (FestivalManager.Instance.GotReward())
        {
            // Tapping the bubble calls TakeReward, which, once the reward is granted, raises
            // OnRewardTaken and so reaches OnReward.
            Bubbles.ShowCustom(this.fest.BubbleNode, Bubbles.BDrop(this.BubbleIcon, this.fest.TakeReward));
        }
    }

    private void OnReward()
    {
        AudioController.Play("coin");
        FestivalFireworks.Play();
        Bubbles.HideAll(this.fest.BubbleNode);
    }

    /// <summary>
    /// Adapter that matches the job event signature.
    /// </summary>
    private void OnBegin(Mimenia.SDK.Entities.ComponentJobQueueData _componentJobQueueData, Mimenia.SDK.Entities.EntityJob _entityJob)
    {
        OnBegin("start");
    }

    private void OnEnd(Mimenia.SDK.Entities.ComponentJobQueueData _componentJobQueueData, Mimenia.SDK.Entities.EntityJob _entityJob)
    {
        OnEnd("end");
    }
}
