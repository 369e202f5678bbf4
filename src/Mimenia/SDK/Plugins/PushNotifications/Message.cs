namespace Mimenia.SDK.Plugins.PushNotifications
{
	/// <summary>
	/// A local notification to schedule: its kind, the seconds until it is due, and and its text:
	/// the string <c>textId</c>, to be localized and filled with <c>args</c>.
	/// </summary>
	public class Message
	{
		public readonly string id;
		public readonly long delay;
		public readonly string textId;
		public readonly object[] args;

		public Message(string id, long delay, string textId, params object[] args) {
			this.id = id;
			this.delay = delay;
			this.textId = textId;
			this.args = args;
		}
	}
}
