using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// An entity's jobs: the first in the queue runs, counted down each second; when it ends its
	/// item waits as a drop and the next begins. The queue holds its slots (more are bought with
	/// gems); the drops go to the player's storage when claimed.
	/// </summary>
	[Serializable]
	public class ComponentJobQueueData : ComponentDataBase<ComponentJobQueue, ComponentJobQueueSettings>
	{
		public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;
		public event Action<ComponentJobQueueData> OnDropsClaimed;

		/// <summary>
		/// The queue or its slots changed.
		/// </summary>
		public event Action OnQueueUpdate;

		private readonly Queue<EntityJob> jobs = new Queue<EntityJob>();
		private readonly List<EntityDrop> drops = new List<EntityDrop>();

		/// <summary>
		/// Slots bought beyond the settings' QueueSlots.
		/// </summary>
		private int slotsBought;

		public Queue<EntityJob> GetJobs()
		{
			return jobs;
		}

		/// <summary>
		/// The running job; null when the queue is empty.
		/// </summary>
		public EntityJob GetCurrentJob()
		{
			return jobs.Count > 0 ? jobs.Peek() : null;
		}

		public bool GotJob()
		{
			return jobs.Count > 0;
		}

		public bool GotDrop()
		{
			return drops.Count > 0;
		}

		public EntityDrop[] GetDrop()
		{
			return drops.ToArray();
		}

		/// <summary>
		/// The drops waiting become these.
		/// </summary>
		public void SetDrop(EntityDrop[] _drops)
		{
			drops.Clear();
			drops.AddRange(_drops);
			OnQueueUpdate.Execute();
		}

		/// <summary>
		/// Puts all the drops into the player's storage, or, when they don't all fit, none; then
		/// _canInterrupt offers to extend the full storage.
		/// </summary>
		public bool ClaimDropAll(bool _canInterrupt = false, GameObject _source = null, DisplayType _displayType = DisplayType.Normal)
		{
			return Claim(new List<EntityDrop>(drops), _canInterrupt, _source, _displayType);
		}

		public bool ClaimDrop(EntityDrop _drop, bool _canInterrupt = true, GameObject _source = null, DisplayType displayType = DisplayType.Normal)
		{
			return drops.Contains(_drop) && Claim(new List<EntityDrop> { _drop }, _canInterrupt, _source, displayType);
		}

		private bool Claim(List<EntityDrop> _drops, bool _canInterrupt, GameObject _source, DisplayType _displayType)
		{
			if (_drops.Count == 0)
				return false;
			var items = new List<Item>(_drops.ToArray());
			PlayerItems storage = Entity.Player.Items;
			if (!storage.CanAddItems(items, ProcessMethod.Reject, _canInterrupt))
				return false;
			if (!storage.AddItems(items, _source ?? Entity.ViewGameObject, StatisticTag.COMPLETE, ProcessMethod.Reject, _displayType))
				return false;
			drops.RemoveAll(_drops.Contains);
			OnDropsClaimed.Execute(this);
			OnQueueUpdate.Execute();
			return true;
		}

		/// <summary>
		/// How many jobs the queue holds, the running one counted.
		/// </summary>
		public int GetQueueSlots()
		{
			return Settings.QueueSlots + slotsBought;
		}

		/// <summary>
		/// The gem price of the queue's slot number _slot (counted from 1); 0 for the slots it
		/// has from the start and for those not for sale.
		/// </summary>
		public int SlotPrice(int _slot)
		{
			int index = _slot - Settings.QueueSlots - 1;
			return index >= 0 && index < Settings.SlotPrices.Count ? Settings.SlotPrices[index] : 0;
		}

		/// <summary>
		/// Sets the queue's slots to _count, those beyond the settings' counting as bought.
		/// </summary>
		public void SetSlotCount(byte _count)
		{
			slotsBought = Math.Max(0, _count - Settings.QueueSlots);
			OnQueueUpdate.Execute();
		}

		/// <summary>
		/// Buys the next slot with gems; false when none is for sale or the player lacks the gems.
		/// </summary>
		public bool SlotPurchase()
		{
			int price = SlotPrice(GetQueueSlots() + 1);
			if (price <= 0)
				return false;
			PlayerItems items = Entity.Player.Items;
			if (!items.RemoveItem(items.Gems.id, price, Entity.ViewGameObject, StatisticTag.SLOTBUY))
				return false;
			slotsBought++;
			OnQueueUpdate.Execute();
			return true;
		}

		/// <summary>
		/// Queues the recipe of the settings that makes _item.
		/// </summary>
		public EntityJob AddJob(ItemData _item)
		{
			return AddJob(Settings.GetRecipe(_item.id));
		}

		/// <summary>
		/// Queues a job that makes nothing and lasts _seconds.
		/// </summary>
		public EntityJob AddJob(int _seconds)
		{
			return AddJob(new ItemCraftData { Time = _seconds });
		}

		public EntityJob AddJob(ItemCraftData _recipe)
		{
			var job = new EntityJob(_recipe);
			jobs.Enqueue(job);
			OnProduceEnqueue.Execute(this, job);
			OnQueueUpdate.Execute();
			if (jobs.Count == 1)
				Begin(job);
			return job;
		}

		/// <summary>
		/// Ends the running job at once (sped up).
		/// </summary>
		public void DoCurrentJob()
		{
			if (jobs.Count > 0)
				Finish();
		}

		/// <summary>
		/// The entity produces (PRODUCE) while a job runs, and is IDLE once the queue is done.
		/// </summary>
		private void Begin(EntityJob _job)
		{
			_job.Timer = _job.Recipe.Time;
			Entity.StateChange(EntityState.PRODUCE);
			OnProduceBegin.Execute(this, _job);
			if (_job.Timer <= 0f)
				Finish();
		}

		private void Finish()
		{
			EntityJob job = jobs.Dequeue();
			job.Timer = 0f;
			if (job.Count > 0)
				drops.Add(new EntityDrop(job.AsItem, job.Count));
			OnProduceFinish.Execute(this, job);
			OnQueueUpdate.Execute();
			if (jobs.Count > 0)
				Begin(jobs.Peek());
			else
				Entity.StateChange(EntityState.IDLE);
		}

		public override void UpdateSecond(float _delta)
		{
			EntityJob job = GetCurrentJob();
			if (job == null)
				return;
			job.Timer -= _delta;
			if (job.Timer <= 0f)
				Finish();
		}

		public override JsonObject Serialize()
		{
			if (jobs.Count == 0 && drops.Count == 0 && slotsBought == 0)
				return null;
			var queued = new JsonArray();
			foreach (EntityJob job in jobs)
				queued.Add(job.ID >= 0 ? job.ID : (object)new JsonObject { { "s", job.Recipe.Time } });
			var dropped = new JsonArray();
			foreach (Item drop in drops)
				dropped.Add(drop.Serialize());

			var data = new JsonObject();
			data["j"] = queued;
			data["t"] = jobs.Count > 0 ? jobs.Peek().Timer : 0f;
			data["d"] = dropped;
			data["s"] = slotsBought;
			return data;
		}

		/// <summary>
		/// The running job goes on with the time it had left.
		/// </summary>
		public override void Deserialize(JsonObject _data)
		{
			jobs.Clear();
			drops.Clear();
			foreach (object id in JSONHelper.Get(_data, "j", new JsonArray()))
			{
				// A job that only takes time is kept with its length.
				ItemCraftData recipe = id is JsonObject ? new ItemCraftData { Time = JSONHelper.Get((JsonObject)id, "s", 0f) } : Settings.GetRecipe(id.Cast(0));
				if (recipe != null)
					jobs.Enqueue(new EntityJob(recipe));
			}
			if (jobs.Count > 0)
			{
				jobs.Peek().Timer = JSONHelper.Get(_data, "t", 0f);
				Entity.StateChange(EntityState.PRODUCE);
			}
			foreach (JsonObject drop in JSONHelper.Get(_data, "d", new JsonArray()))
				drops.Add(new EntityDrop(new Item(drop)));
			slotsBought = JSONHelper.Get(_data, "s", 0);
		}
	}
}
