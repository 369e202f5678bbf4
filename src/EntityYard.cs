/*
 * Keeps a pen of animals of the type set in its entity data, fills it up to the "min" count on
 * Start and refuses more than "max". Each animal it takes in is moved to a free spot, and the pen
 * listens to that animal's job queue. The start of production raises OnFed, finished production
 * raises OnProduce, and the pen's animation switches between "act1" and "off" with the work.
 * Tapping the pen opens the window named by the animal type's job queue settings. Saving stores
 * the IDs of its animals, which AfterDeserialize takes in again.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

using Mimenia.SDK.Items;
using Mimenia.SDK.Mounts;
using Mimenia.SDK.Plugins;

[UsedImplicitly]
[RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter))]
public class EntityYard : EntityBase
{
    [NonSerialized]
    public EntityData UnitType;
    [NonSerialized]
    public Vector2 YardSize;
    [NonSerialized]
    public int MinUnits;
    [NonSerialized]
    public int MaxUnits;
    [NonSerialized]
    public List<EntityAnimal> Units = new List<EntityAnimal>();
    protected ComponentMapObjectData Map;

    public event Action<EntityAnimal> OnFed;
    public event Action<EntityAnimal, EntityJob> OnProduce;

    protected override void Init()
    {
        base.Init();
        // A missing "animal" value is only logged; OnSelect handles the resulting null type.
        this.UnitType = this.EntityData.GetValue<EntityData>("animal", null);
        if (this.UnitType == null)
            Debug.LogError("EntityYard lacks FilterValues with 'animal' param");
        this.MinUnits = this.EntityData.GetValue<int>("min", 0);
        // With "max" absent this stays 0, and UnitAdd then rejects every animal, including the
        // ones Start creates.
        this.MaxUnits = this.EntityData.GetValue<int>("max", 0);
        this.Map = GetData<ComponentMapObjectData>();
        this.Map.OnSelectFirst += this.OnSelect;
        this.YardSize = new Vector2(this.Map.MapSize.x, this.Map.MapSize.z );
    }
    
    public override void Start()
    {
        base.Start();
        // Counting starts from the current list, so animals already in the pen count toward the
        // minimum.
        for (int i = this.Units.Count; i < MinUnits; i++)
        {
            EntityAnimal unit = (EntityAnimal) Create(this.UnitType, this.ViewObjectPosition, null, this.Controller);
            this.UnitAdd(unit);
        }
    }

    
    /// <summary>
    /// A tap on the pen (an animal passes its tap on to it) opens the window its animals' job
    /// queue names, to feed them and collect what they made.
    /// </summary>
    private bool OnSelect(bool _isSelf)
    {
        ComponentJobQueueSettings jobs = this.UnitType != null ? this.UnitType.GetSettings<ComponentJobQueueSettings>() : null;
        if (!_isSelf || jobs == null || jobs.Window == null) return false;
        Mimenia.SDK.GUI.GUIManager.Instance.GetWindow(jobs.Window).Open(this);
        return true;
    }

    public bool UnitExist(EntityAnimal _unit)
    {
        return this.Units.Contains(_unit);
    }

    /// <summary>
    /// Ignores null, duplicates and a full pen; an animal that belongs to another pen is released
    /// from that pen first.
    /// </summary>
    public virtual void UnitAdd(EntityAnimal _unit, bool _asNewUnit = true)
    {
        if (_unit == null 
            || this.UnitExist(_unit) 
            || this.Units.Count >= this.MaxUnits) return;
        
        if (_unit.Yard != null) _unit.Yard.UnitRemove(_unit);

        // The camera flies over only for new arrivals, only when no restriction bit other than
        // Move is set, and only when the animal starts farther away than the pen's diagonal: for a
        // 3 by 4 pen, more than 5 units.
        bool showCamera = _asNewUnit && (GameCamera.GetRestrictions() | GameCamera.Restrictions.Move) == GameCamera.Restrictions.Move 
                          && Vector3.Distance(_unit.ViewObjectWorldPosition, this.ViewObjectPosition) > this.YardSize.magnitude;
        this.Units.Add(_unit);
        _unit.Parent = this;
        _unit.Yard = this;
        Vector3 newPosition = this.GetYardPosition(_unit);
        _unit.ViewObjectWorldPosition = newPosition;
        ComponentJobQueueData jobData = _unit.GetData<ComponentJobQueueData>();
        // These two handlers are removed again in UnitRemove when the animal leaves the pen.
        jobData.OnProduceBegin += this.DidFed;
        jobData.OnProduceFinish += this.DidProduce;
        var anim = this.GetData<ComponentAnimatorData>();
        if ( anim != null)
        {
            // Queuing work switches the pen to "act1"; each finished job returns it to "off" once
            // no animal in the pen still has a job.
            jobData.OnProduceEnqueue += ( _data,  _job ) => anim.SwitchToState("act1");
            jobData.OnProduceFinish += ( _data,  _job ) => 
            {
                if (this.Units.Find(x=>x.GetData<ComponentJobQueueData>().GotJob()) == null)
                    anim.SwitchToState("off");
            };
        }

        if (showCamera && this.Player.Loaded)
        {
            GameCamera.instance.Show(ViewObjectWorldPosition);
            GameCamera.instance.onCameraReach += ()=>
            {
                // Plays a puff from the "particles" pool at the animal's new spot, and the puff
                // goes back to the pool after 4 seconds.
                SpawnPool poolInstance = PoolManager.Pools ["particles"];
                Transform tr = poolInstance.Spawn("Puff");
                tr.position = newPosition;
                foreach (var particle in tr.GetComponentsInChildren<ParticleSystem>(true))
                {
                    particle.Play();
                }

                poolInstance.Despawn(tr,4);
            };
                
        }
    }

    public virtual void UnitRemove(EntityAnimal _unit)
    {
        var jobData = _unit.GetData<ComponentJobQueueData>();
        jobData.OnProduceBegin -= this.DidFed;
        jobData.OnProduceFinish -= this.DidProduce;
        this.Units.Remove(_unit);
    }

    private void DidFed( ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        var anim = this.GetData<ComponentAnimatorData>();
        if (anim != null)
            anim.SwitchToState("act1");
        this.OnFed.Execute((EntityAnimal)_componentJobQueueData.Entity);
    }

    private void DidProduce(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        this.OnProduce.Execute((EntityAnimal)_componentJobQueueData.Entity, _entityJob);
    }

    public UnitPath GetPath()
    {
        if (ViewObject == null)
            return null;
        var pathMono = ViewObject.GetComponentInChildren<UnitPathMono>();
        return pathMono != null ? pathMono.Path : null;
    }
    public Vector3 GetYardPosition( EntityAnimal _except = null)
    {
        // Without a path the spot is the pen's position plus a random XZ offset scaled by the pen
        // size.
        UnitPath Path = GetPath();
		if(Path == null)
            return this.ViewObjectWorldPosition + Extensions.RandomXZ(YardSize, -0.4f, 0.4f);
		int i = 0;
        Vector3 target = Vector3.zero;
		// Tries up to five random path points and keeps the first one that is at least about 0.89
		// units (the square root of 0.8) from every other animal; if all five are crowded, the
		// last one is used.
		while(i++ < 5)
        {
            UnitPathPosition pos = Path.GetRandom();
            target  = pos.GetRandomPoint();
            var isFlaged = false;
			foreach (var unit in Units)
			{
                // Skips the animal being placed so that its current spot does not count against
                // it.
                if (_except == unit) continue;
				if( (unit.ViewObjectWorldPosition - target).sqrMagnitude < 0.8f) 
				{
				isFlaged = true;
				break;
				}
			}
            if (!isFlaged) break;
        }
        
		return target;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        // Views are created for every animal first, then each animal is placed away from the
        // others.
        foreach(EntityAnimal unit in Units) unit.ViewObjectCreate();
		foreach(EntityAnimal unit in Units) unit.ViewObjectWorldPosition = GetYardPosition(unit);
        ViewObject.ChildNode.gameObject.AddComponent<SortingGroupSorter>();
    }

    public override JsonObject Serialize()
    {
        var data = base.Serialize();
        var unitsJA = new JsonArray(Units.Count);
        foreach (EntityAnimal unit in Units)
            if (unit.Yard == this)
                unitsJA.Add(unit.ID);
        data["un"] = unitsJA;
        return data;
    }

    public override void AfterDeserialize(JsonObject _data)
    {
        base.AfterDeserialize(_data);
        var unitsJA = JSONHelper.Get<JsonArray>(_data,"un", null);
        if (unitsJA != null)
            foreach (var unitId in unitsJA)
                this.UnitAdd(this.Controller.GetEntityByID(unitId.Cast<ushort>(0)) as EntityAnimal, false);
    }
}
