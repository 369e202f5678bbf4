/*
 * Serves as a fixed map spot for tourists. It takes at most one tourist and hands out quests built
 * from the task data stored under key "tasks" in its entity data. It offers a random spot inside
 * it to stand at and points on its edges to loiter around. When a quest there is done, the tourist
 * plays one of two joy animations before moving on.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using Random = UnityEngine.Random;

public class EntityTradeZone : EntityBase, ITouristTarget
{
    private TaskData generator;

    protected override void Init()
    {
        base.Init();
        generator = EntityData.GetValue<TaskData>("tasks");
        if (generator == null)
            Debug.LogError("Generator item for " + EntityData + " is not specified as filter with key 'tasks'.");
        var mapComponent = GetData<ComponentMapObjectData>();
        if (mapComponent != null)
        {
            mapComponent.ObjectType = MapObject.Type.Normal;
            mapComponent.IsDraggable = false;
            mapComponent.IsClickableSet(this, false, 100);
            size = mapComponent.MapSize;
        }
    }

    public bool CanGetTask()
    {
        return EntityTourist.GetTourist(this) == null;
    }

    Vector3 size;

    public QuestInfo GetTask(ItemData _preferedItem = null)
    {
        // The preferred item is ignored; each call adds a new quest from the generator.
        return Player.Tasks.AddQuest(generator);
    }

    public event Action OnTaskChanged;

    public Vector3 GetTargetPosition()
    {
        return ViewObjectPosition + size.RandomXZ(-0.25f, 0.25f);
    }

    public Vector3 GetTargetNearPosition()
    {
        if (Random.value >= .5f)
        {
            // Half the time the point lies on an x edge (x = ±size.x) with z anywhere in
            // ±size.z/2; otherwise it lies on a z edge. With size (4, 0, 2), that gives x = ±4
            // with z in [-1, 1], or x in [-2, 2] with z = ±2.
            return ViewObjectWorldPosition +
                   new Vector3(Random.value >= .5f ? size.x : -size.x, 0, (-.5f + Random.value) * size.z);
        }

        return ViewObjectWorldPosition + new Vector3((-.5f + Random.value) * size.x, 0,
            Random.value >= .5f ? size.z : -size.z);
    }

    public IEnumerator TaskComplete(EntityTourist _target)
    {
        _target.CurrentEntityState = EntityState.IDLE;
        var targetAnimData = _target.GetData<ComponentAnimatorData>();
        targetAnimData.SwitchToState(Random.value < 0.5f ? "Joy1" : "Joy2");
        yield return null;
        yield return new WaitForSeconds(targetAnimData.TimeTillAnimationEnd +
                                        targetAnimData.AnimationLength * 2);
    }
}
