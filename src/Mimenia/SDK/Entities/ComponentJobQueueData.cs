using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// An entity's jobs: the first in the queue runs, counted down each second; when it ends its
	/// item waits as a drop and the next begins.
	/// </summary>
	[Serializable]
	public class ComponentJobQueueData : ComponentDataBase<ComponentJobQueue, ComponentJobQueueSettings>
	{
		public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;

		private readonly Queue<EntityJob> jobs = new Queue<EntityJob>();
		private readonly List<Item> drops = new List<Item>();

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

		/// <summary>
		/// Queues the recipe of the settings that makes _item.
		/// </summary>
		public EntityJob AddJob(ItemData _item)
		{
			return AddJob(Settings.GetRecipe(_item.id));
		}

		public EntityJob AddJob(ItemCraftData _recipe)
		{
			var job = new EntityJob(_recipe);
			jobs.Enqueue(job);
			OnProduceEnqueue.Execute(this, job);
			if (jobs.Count == 1)
				Begin(job);
			return job;
		}

		private void Begin(EntityJob _job)
		{
			_job.Timer = _job.Recipe.Time;
			OnProduceBegin.Execute(this, _job);
			if (_job.Timer <= 0f)
				Finish();
		}

		private void Finish()
		{
			EntityJob job = jobs.Dequeue();
			if (job.Count > 0)
				drops.Add(new Item(job.ID, job.Count));
			OnProduceFinish.Execute(this, job);
			if (jobs.Count > 0)
				Begin(jobs.Peek());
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
			if (jobs.Count == 0 && drops.Count == 0)
				return null;
			var queued = new JsonArray();
			foreach (EntityJob job in jobs)
				queued.Add(job.ID);
			var dropped = new JsonArray();
			foreach (Item drop in drops)
				dropped.Add(drop.Serialize());

			var data = new JsonObject();
			data["j"] = queued;
			data["t"] = jobs.Count > 0 ? jobs.Peek().Timer : 0f;
			data["d"] = dropped;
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
				ItemCraftData recipe = Settings.GetRecipe(id.Cast(0));
				if (recipe != null)
					jobs.Enqueue(new EntityJob(recipe));
			}
			if (jobs.Count > 0)
				jobs.Peek().Timer = JSONHelper.Get(_data, "t", 0f);
			foreach (JsonObject drop in JSONHelper.Get(_data, "d", new JsonArray()))
				drops.Add(new Item(drop));
		}
	}
}
