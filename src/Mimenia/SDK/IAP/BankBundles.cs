using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
	/// <summary>
	/// The bank's bundles, each on a page of the bank window, read from the data asset
	/// "BankBundles".
	/// </summary>
	public class BankBundles : ScriptableObject
	{
		[SerializeField] List<VirtualGood> bundles = new List<VirtualGood>();

		static BankBundles loaded;

		public static List<VirtualGood> list
		{
			get
			{
				if (loaded == null) loaded = Resources.Load<BankBundles>("BankBundles");
				return loaded.bundles;
			}
		}

		/// <summary>
		/// The bundle of that tag (without the build's identifier); null when none has it.
		/// </summary>
		public static VirtualGood getByTag(string _tag)
		{
			return list.Find(_g => _g._tag == _tag);
		}

		/// <summary>
		/// The bundle the store sells under that SKU (its tag with the build's identifier); null when none.
		/// </summary>
		public static VirtualGood getBySKU(string _sku)
		{
			return list.Find(_g => _g.tag == _sku);
		}

		/// <summary>
		/// The SKUs of all bundles, the products the store is opened on.
		/// </summary>
		public static string[] assets()
		{
			return list.ConvertAll(_g => _g.tag).ToArray();
		}

		/// <summary>
		/// What the player has paid for bundles so far, in whole units of the store's currency.
		/// </summary>
		public static int BuySum
		{
			get { return PlayerPrefs.GetInt("BuySum"); }
			set
			{
				PlayerPrefs.SetInt("BuySum", value);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// What the player has paid for bundles, as text; empty while nothing is bought.
		/// </summary>
		public static string Buyed()
		{
			return BuySum > 0 ? BuySum.ToString() : string.Empty;
		}
	}
}
