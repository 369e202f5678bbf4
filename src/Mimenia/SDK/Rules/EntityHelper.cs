using Mimenia.SDK.Items;

namespace Mimenia.SDK.Rules
{
	/// <summary>
	/// The shop's rules for an entity, for the home player.
	/// </summary>
	public static class EntityHelper
	{
		public static EntityData.CanBuyInfo Buyable(EntityData _entity)
		{
			return _entity.CanBuy(Player.Current);
		}

		/// <summary>
		/// The price of the next one the home player buys.
		/// </summary>
		public static Item Price(EntityData _entity)
		{
			return _entity.GetPrice(Player.Current);
		}
	}
}
