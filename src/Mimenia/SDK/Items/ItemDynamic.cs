using System;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// An item whose count is a formula of the arguments a rule passes (an area's size, say).
	/// </summary>
	[Serializable]
	public class ItemDynamic
	{
		[Id(typeof(ItemDatabase))]
		public int id;

		public Expression Count = new Expression("0");

		/// <summary>
		/// The item with its count worked out from _args (rounded as EvaluateToInt does).
		/// </summary>
		public Item AsItem(params Expression.Arg[] _args)
		{
			return new Item(id, Count.EvaluateToInt(_args));
		}
	}
}
