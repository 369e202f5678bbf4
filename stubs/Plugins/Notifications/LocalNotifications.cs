// Stands in for the device's local notifications (the phone's notification scheduler behind the game's
// native plug-in): nothing is shown; it keeps each notification scheduled, with its text and the time
// it is due, until they are cancelled, and logs each scheduling and cancelling.
using System;
using System.Collections.Generic;

namespace Mimenia.Native
{
    public static class LocalNotifications
    {
        public class Notification
        {
            public string Id;
            public string Text;
            public DateTime FireTime;
        }

        /// <summary>The notifications scheduled and not cancelled.</summary>
        public static readonly List<Notification> Scheduled = new List<Notification>();

        public static void Schedule(string id, string text, DateTime fireTime)
        {
            Scheduled.Add(new Notification { Id = id, Text = text, FireTime = fireTime });
            UnityEngine.Debug.Log("Notification " + id + " at " + fireTime.ToString("yyyy-MM-dd HH:mm:ss") + ": " + text);
        }

        public static void CancelAll()
        {
            if (Scheduled.Count > 0)
                UnityEngine.Debug.Log("Notifications cancelled: " + Scheduled.Count);
            Scheduled.Clear();
        }
    }
}
