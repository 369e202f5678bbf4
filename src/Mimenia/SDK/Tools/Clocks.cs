using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools {
	/// <summary>
	/// The game's clock in whole seconds. It starts at the system's unix time and then runs with the
	/// engine's real time, so saved times stay valid across sessions. Ticks once a second and calls
	/// each subscriber when its time is reached.
	/// </summary>
	public class Clocks : MonoBehaviour {
		private static Clocks runner;
		private static long start = -1;
		private static long lastTick = -1;
		private static Action tick;
		private static readonly Dictionary<object, KeyValuePair<long, Action>> subscriptions = new Dictionary<object, KeyValuePair<long, Action>>();

		/// <summary>
		/// Raised once a second of game time.
		/// </summary>
		public static event Action OnTick {
			add { Run(); tick += value; }
			remove { tick -= value; }
		}

		/// <summary>
		/// Seconds since 1970 by the system clock.
		/// </summary>
		public static long UnixTime {
			get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		}

		public static long time {
			get {
				if (start < 0)
					start = UnixTime - (long)Time.realtimeSinceStartup;
				return start + (long)Time.realtimeSinceStartup;
			}
		}

		/// <summary>
		/// The clock's time at the date (by the system clock).
		/// </summary>
		public static long ToTime(DateTime _date) {
			return time + (long)(_date - DateTime.Now).TotalSeconds;
		}

		/// <summary>
		/// "h:mm:ss", or "m:ss" under an hour; negative times show as zero.
		/// </summary>
		public static string SecToTime(float _seconds) {
			var span = TimeSpan.FromSeconds(Math.Max(0, (long)Math.Ceiling(_seconds)));
			return span.TotalHours >= 1
				? string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds)
				: string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
		}

		public static string HourToString(int _hour) {
			return string.Format("{0:00}:00", _hour);
		}

		/// <summary>
		/// The first of the hours of the day still ahead now, or the earliest of them (tomorrow's) when
		/// all have passed today; -1 when there are none.
		/// </summary>
		public static int GetClosestHour(int[] _hours) {
			int now = DateTime.Now.Hour, next = -1, first = -1;
			foreach (var hour in _hours) {
				if (hour > now && (next < 0 || hour < next))
					next = hour;
				if (first < 0 || hour < first)
					first = hour;
			}
			return next >= 0 ? next : first;
		}

		/// <summary>
		/// Calls the action once the clock reaches the time; replaces the owner's earlier subscription.
		/// </summary>
		public static void Subscribe(object _owner, long _time, Action _action) {
			Run();
			subscriptions[_owner] = new KeyValuePair<long, Action>(_time, _action);
		}

		public static void Unsubscribe(object _owner) {
			subscriptions.Remove(_owner);
		}

		private static void Run() {
			if (runner == null) {
				var go = new GameObject("Clocks");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<Clocks>();
			}
		}

		private void Update() {
			long now = time;
			if (now == lastTick)
				return;
			lastTick = now;
			// A callback may subscribe or unsubscribe owners, so each is looked up again before it fires.
			foreach (var owner in new List<object>(subscriptions.Keys)) {
				KeyValuePair<long, Action> subscription;
				if (subscriptions.TryGetValue(owner, out subscription) && subscription.Key <= now) {
					subscriptions.Remove(owner);
					subscription.Value();
				}
			}
			tick.Execute();
		}
	}
}
