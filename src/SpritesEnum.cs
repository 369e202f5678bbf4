/// <summary>
/// The price marks a shop or a need message shows beside a figure (ShopWindow.GetPriceSprite).
/// </summary>
public enum SpritesEnum
{
	People,
	Timer,
	MaxPeople
}
