/*
 * Describes one purchasable bank bundle: its fallback price, its sticker, its item id, and an
 * amount formula evaluated at the player's level. Store prices are filled in at runtime.
 */
using UnityEngine;
using Mimenia.SDK.Items;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Mimenia.SDK.IAP
{
	[System.Serializable]
	public class VirtualGood
	{
		public float _price;
		public string _tag;
		public string page;
		public bankPromoIcons showBanner;
		/// <summary>
		/// Not saved, so it starts true on each load; the Unity IAP wrapper clears it when the
		/// store cannot sell this SKU.
		/// </summary>
		[System.NonSerialized]
		public bool canPurchase = true;

		[Id(typeof(ItemDatabase))]
		public int id;
		public Expression amountExpression = new Expression("1");

		private string loadedPrice = string.Empty;
		public string price
		{
			get
			{
				// Without a store price it falls back to the serialized number and the currency;
				// for example, _price 5 with no currency gives "5 $".
				if (string.IsNullOrEmpty(loadedPrice)) return string.Format("{0} {1}", _price, this.currency);
				return loadedPrice;
			}
			set { loadedPrice = value; }
		}

		private string _currency = string.Empty;
		public string currency
		{
			get { return string.IsNullOrEmpty(_currency) ? "$" : _currency; }
			set { _currency = value; }
		}

		public int amount
		{
			// The cast truncates toward zero, so a formula result of 2.7 yields 2.
			get { return (int)amountExpression.Evaluate(new Expression.Arg[] { new Expression.Arg("L", Player.Current.level) }); }
		}
		public string tag { get { return _tag + "." + Config.CurrentBundle.identifier; } }

		public string icon
		{
			get
			{
				switch (this.showBanner)
				{
					case bankPromoIcons.BEST:
						return "stiker_best";
					case bankPromoIcons.HIT:
						return "stiker_hit";
					case bankPromoIcons.HOT:
						return "stiker_hot";
					case bankPromoIcons.NEW:
						return "stiker_new";
					default:
						return string.Empty;
				}
			}
		}
	}
}
