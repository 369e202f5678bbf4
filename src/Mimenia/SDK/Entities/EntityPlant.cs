using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A plant on the map: bare, it is sown with its ItemRequired dragged onto it (a collect, which
	/// takes one and a life), then grows its crop, its job queue's first recipe; the ripe crop waits
	/// as drops, shown by its view's TableItem, for the basket. Once harvested it is bare again;
	/// with no life left it goes then. A tap opens its window, UIPlantsInterface.
	/// </summary>
	[UnityEngine.RequireComponent(typeof(ComponentJobQueue))]
	public class EntityPlant : EntityCollectable
	{
		public ComponentJobQueueData jobs { get; private set; }

		/// <summary>
		/// Bare: nothing grows on it and no crop waits; it waits to be sown.
		/// </summary>
		public bool IsDead
		{
			get { return !jobs.GotJob() && !jobs.GotDrop(); }
		}

		/// <summary>
		/// It is sown only while bare.
		/// </summary>
		public override bool IsCollectable
		{
			get { return base.IsCollectable && IsDead; }
		}

		public bool GotDrop()
		{
			return jobs.GotDrop();
		}

		protected override void Init()
		{
			jobs = GetData<ComponentJobQueueData>();
			base.Init();
			jobs.OnDropsClaimed += _data =>
			{
				if (Lives == 0 && !jobs.GotDrop())
				{
					Destroy();
				}
			};
		}

		/// <summary>
		/// Sown: the crop begins to grow.
		/// </summary>
		protected override void CollectLivesChange()
		{
			jobs.AddJob(jobs.Settings.RecipeList.First(null));
		}

		/// <summary>
		/// A tap opens its window whatever its stage: the seed, the growing crop or the basket.
		/// </summary>
		protected override bool OnSelect(bool _isSelf)
		{
			if (!_isSelf)
			{
				return false;
			}
			OpenWindow();
			return true;
		}

		protected override void OpenWindow()
		{
			GUIManager.Instance.GetWindow<UIPlantsInterface>().Open(this);
		}
	}
}
