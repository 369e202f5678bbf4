namespace Mimenia.SDK.IAP
{
	/// <summary>
	/// The sticker a bank bundle shows; the bank window takes its badge by this index.
	/// </summary>
	public enum bankPromoIcons : byte { NONE, BEST, HIT, HOT, NEW }
}
