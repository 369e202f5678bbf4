namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// What an entity is doing, which its view shows; NONE is the default.
	/// </summary>
	public enum EntityState
	{
		NONE,
		IDLE,
		MOVE,
		PRODUCE,
		UPGRADE,
		ATTACK,
		Working
	}
}
