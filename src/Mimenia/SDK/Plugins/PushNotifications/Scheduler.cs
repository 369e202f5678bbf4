using System;
using Mimenia.Native;
using UnityEngine;

namespace Mimenia.SDK.Plugins.PushNotifications
{
	/// <summary>
	/// Hands the device the home player's reminders: when the game pauses or quits, each of its
	/// entities that is an ISender with a message due later is scheduled as a local notification at
	/// its time; a start or the game coming back clears them.
	/// </summary>
	public class Scheduler : MonoBehaviour
	{
		private void Start()
		{
			LocalNotifications.CancelAll();
		}

		private void OnApplicationPause(bool _paused)
		{
			if (_paused)
				Schedule();
			else
				LocalNotifications.CancelAll();
		}

		private void OnApplicationQuit()
		{
			Schedule();
		}

		private static void Schedule()
		{
			LocalNotifications.CancelAll();
			Player player = Player.Current;
			if (player == null || !player.Loaded)
				return;
			foreach (ISender sender in player.Entities.GetEntities<ISender>())
			{
				Message message = sender.PushMessage();
				// A time already passed has nothing left to remind of.
				if (message == null || message.delay <= 0)
					continue;
				string[] args = Array.ConvertAll(message.args ?? new object[0], _a => Convert.ToString(_a));
				LocalNotifications.Schedule(message.id, Language.Get(message.textId, args), DateTime.Now.AddSeconds(message.delay));
			}
		}
	}
}
