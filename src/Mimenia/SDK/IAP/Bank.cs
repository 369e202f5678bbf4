namespace Mimenia.SDK.IAP
{
	/// <summary>
	/// Buying a bank bundle: the purchase goes to the store, which delivers the goods once it
	/// reports the bundle paid.
	/// </summary>
	public static class Bank
	{
		public static void Buy(VirtualGood _good)
		{
			if (_good == null || !_good.canPurchase) return;
			IAPWrapper.Purchase(_good.tag);
		}
	}
}
