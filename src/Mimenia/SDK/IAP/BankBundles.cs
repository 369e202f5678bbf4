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
	}
}
