using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A building that produces through its job queue: a tap collects what waits, shows the running
	/// job's progress, or opens its window to start a job.
	/// </summary>
	[UnityEngine.RequireComponent(typeof(ComponentJobQueue))]
	public class EntityProducer : EntityBase
	{
		public ComponentJobQueueData jobs { get; protected set; }

		public static event Action<EntityProducer> OnReady;
		public static event Action<EntityProducer> OnIdle;
		public static event Action<EntityProducer> OnCollect;
		public static event Action<EntityProducer> OnStart;

		/// <summary>
		/// Asked before the drops are collected, while GetDrop still holds them.
		/// </summary>
		public static event Func<EntityProducer, bool> OnTryCollect;

		protected override void Init()
		{
			base.Init();
			jobs = GetData<ComponentJobQueueData>();
			jobs.OnProduceBegin += (_data, _job) => OnStart.Execute(this);

			ComponentMapObjectData map = GetData<ComponentMapObjectData>();
			if (map != null)
			{
				map.OnSelectFirst += OnSelect;
			}
		}

		/// <summary>
		/// Ready is told after the finish handlers of the entity's own kind (the mine's drops) have run.
		/// </summary>
		public override void Start()
		{
			base.Start();
			jobs.OnProduceFinish += (_data, _job) => OnReady.Execute(this);
		}

		protected override void OnViewEnable()
		{
			base.OnViewEnable();
			if (jobs.GotDrop())
			{
				OnReady.Execute(this);
			}
			if (IsIdle())
			{
				OnIdle.Execute(this);
			}
		}

		protected virtual bool OnSelect(bool _isSelf)
		{
			if (!_isSelf)
			{
				return false;
			}
			if (IsReady())
			{
				// Collected, or it doesn't fit and the full storage offers to extend: the tap is
				// taken either way.
				TryCollect();
				return true;
			}
			if (IsWorking())
			{
				WindowBase.Open<UIProgressInterface>(this);
			}
			else
			{
				OpenWindow();
			}
			return true;
		}

		/// <summary>
		/// The window of the building's production, as its settings name it.
		/// </summary>
		protected virtual void OpenWindow()
		{
			if (jobs.Settings.Window != null)
			{
				GUIManager.Instance.GetWindow(jobs.Settings.Window).Open(this);
			}
		}

		public EntityDrop[] GetDrop()
		{
			return jobs.GetDrop();
		}

		/// <summary>
		/// Nothing made nor being made.
		/// </summary>
		public bool IsIdle()
		{
			return !jobs.GotJob() && !jobs.GotDrop();
		}

		public bool IsWorking()
		{
			return jobs.GotJob();
		}

		public bool IsReady()
		{
			return jobs.GotDrop();
		}

		/// <summary>
		/// What waits doesn't fit in the player's storage.
		/// </summary>
		public bool DropIsFull()
		{
			return jobs.GotDrop() && !Player.Items.CanAddItems(jobs.GetDrop());
		}

		/// <summary>
		/// The player holds what the recipe takes and the queue has a free slot.
		/// </summary>
		public bool CanStart(ItemCraftData _recipe)
		{
			return _recipe != null && jobs.GetJobs().Count < jobs.GetQueueSlots()
				&& Player.Items.CanRemoveItems(_recipe.Components);
		}

		/// <summary>
		/// Takes the recipe's goods and queues the job; false when it can't start.
		/// </summary>
		public bool StartJob(ItemCraftData _recipe)
		{
			if (!CanStart(_recipe) || !Player.Items.RemoveItems(_recipe.Components, ViewGameObject, StatisticTag.RECIPE))
			{
				return false;
			}
			jobs.AddJob(_recipe);
			return true;
		}

		public virtual bool StartJob(ItemData _item)
		{
			return _item != null && StartJob(jobs.Settings.GetRecipe(_item.id));
		}

		/// <summary>
		/// With no drop given, all that waits is collected; otherwise only the given one. False
		/// when nothing waits or it doesn't fit (then the full storage offers to extend).
		/// </summary>
		public bool TryCollect(EntityDrop _drop = null)
		{
			if (!jobs.GotDrop())
			{
				return false;
			}
			if (OnTryCollect != null)
			{
				foreach (Func<EntityProducer, bool> handler in OnTryCollect.GetInvocationList())
				{
					handler(this);
				}
			}
			bool collected = _drop == null
				? jobs.ClaimDropAll(true, null, DisplayType.Drop)
				: jobs.ClaimDrop(_drop, displayType: DisplayType.Drop);
			if (!collected)
			{
				return false;
			}
			OnCollect.Execute(this);
			if (IsIdle())
			{
				OnIdle.Execute(this);
			}
			return true;
		}
	}
}
