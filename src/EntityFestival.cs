/*
 * Festival map entity that wraps its job queue and map data. Selecting it on the map first claims
 * a pending festival reward when no job is running, and claiming raises OnRewardTaken only when
 * the festival manager reports that the reward was granted.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueue))]
public class EntityFestival : Mimenia.SDK.Entities.EntityBase
{
    public event Action OnRewardTaken;

    private ComponentJobQueueData Job;
    private ComponentMapObjectData Map;


    public GameObject MapObject
    {
        get { return this.Map.mapObject.BubbleNode.gameObject; }
    }

    protected override void Init()
    {
        base.Init();
        this.Job = this.GetData<ComponentJobQueueData>();
        this.Map = this.GetData<ComponentMapObjectData>();
        if (this.Map != null)
        {
            // Returns true only when the reward was claimed.
            this.Map.OnSelectFirst += (_b) => {
                if(FestivalManager.Instance.GotReward() && !GotJob())
                {
                    TakeReward();
                    return true;
                }
                return false;
            };
        }
    }

    public void StartJob(int duration)
    {
        this.Job.AddJob(duration);
    }

    public bool GotJob()
    {
        return this.Job.GotJob();
    }

    public void TakeReward()
    {
        if (FestivalManager.Instance.GetReward())
            Extensions.Execute(this.OnRewardTaken);
    }
}
