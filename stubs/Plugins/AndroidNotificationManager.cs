// Stand-in for the Android native plugin's local notifications (AndroidNotificationManager): the
// scheduled notifications are recorded in Instance.Scheduled, where tests read them; schedules
// and cancels are logged.
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
    public class LocalNotification
    {
        public int id;
        public string title;
        public string message;
        public int seconds;
    }

    public readonly List<LocalNotification> Scheduled = new List<LocalNotification>();
    int lastId;

    public void CancelAllLocalNotifications()
    {
        Debug.Log("Notifications cancelled: " + Scheduled.Count);
        Scheduled.Clear();
    }

    /// <summary>
    /// Schedules a notification shown after the given seconds; returns its id.
    /// </summary>
    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        var notification = new LocalNotification { id = ++lastId, title = title, message = message, seconds = seconds };
        Scheduled.Add(notification);
        Debug.Log("Notification " + notification.id + " in " + seconds + " s: " + title + ": " + message);
        return notification.id;
    }
}
