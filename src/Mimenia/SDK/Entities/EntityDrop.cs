using Mimenia.SDK.Items;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// What a job made, waiting at its entity to be collected.
	/// </summary>
	public class EntityDrop : Item
	{
		public EntityDrop(ItemData _data, int _count) : base(_data, _count)
		{
		}

		public EntityDrop(Item _item) : base(_item)
		{
		}

		public int ID
		{
			get { return id; }
		}

		public ItemData AsItem
		{
			get { return Data; }
		}
	}
}
