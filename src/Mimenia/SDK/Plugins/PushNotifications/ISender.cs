namespace Mimenia.SDK.Plugins.PushNotifications
{
	/// <summary>
	/// An entity that wants to remind the player of something later: it answers the reminder
	/// it would schedule now, or null when it has nothing to wait for.
	/// </summary>
	public interface ISender
	{
		Message PushMessage();
	}
}
