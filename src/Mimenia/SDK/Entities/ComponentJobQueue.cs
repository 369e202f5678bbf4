using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Production: each entity keeps a queue of jobs, each making a recipe's item in the recipe's
	/// time, one after another; what they make waits as drops until collected.
	/// </summary>
	[ComponentUpdate(UpdateEvent.Second)]
	public class ComponentJobQueue : ComponentBase<ComponentJobQueueSettings, ComponentJobQueueData>
	{
		public override string NameShort()
		{
			return "JOBS";
		}

		public override string NameFull()
		{
			return "Job queue";
		}
	}

	public class ComponentJobQueueSettings : ComponentSettingsBase
	{
		/// <summary>
		/// What the entities make.
		/// </summary>
		public List<ItemCraftData> RecipeList = new List<ItemCraftData>();

		/// <summary>
		/// The picture of what collects the drops (a basket).
		/// </summary>
		public Sprite CollectorImage;

		/// <summary>
		/// The window that a tap on a producer opens (unset: none).
		/// </summary>
		public TypeSerialized Window;

		/// <summary>
		/// How many jobs the queue holds at first, the running one counted.
		/// </summary>
		public int QueueSlots = 2;

		/// <summary>
		/// The gem price of each slot bought after those, in order; no more are sold.
		/// </summary>
		public List<int> SlotPrices = new List<int>();

		/// <summary>
		/// The recipe making the item with that id; null when none does.
		/// </summary>
		public ItemCraftData GetRecipe(int _itemId)
		{
			return RecipeList.Find(_r => _r.Item != null && _r.Item.id == _itemId);
		}
	}

	/// <summary>
	/// One making of a recipe.
	/// </summary>
	public class EntityJob
	{
		public readonly ItemCraftData Recipe;

		/// <summary>
		/// Seconds left, from the job's start.
		/// </summary>
		public float Timer;

		/// <summary>
		/// How many of the item the job makes (zero: a job that makes nothing, as a repair).
		/// </summary>
		public int Count;

		/// <summary>
		/// The time (Clocks.time) the job is done at.
		/// </summary>
		public long endingTime
		{
			get { return Clocks.time + (long) Mathf.Ceil(Timer); }
		}

		public EntityJob(ItemCraftData _recipe)
		{
			Recipe = _recipe;
			Timer = _recipe.Time;
			Count = _recipe.Item != null ? _recipe.Item.Count : 0;
		}

		/// <summary>
		/// The id of the item made (-1: a job that only takes time).
		/// </summary>
		public int ID
		{
			get { return Recipe.Item != null ? Recipe.Item.id : -1; }
		}

		public ItemData AsItem
		{
			get { return Recipe.Item != null ? Recipe.Item.Data : null; }
		}
	}
}
