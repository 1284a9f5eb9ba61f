// Stands in for the phone's local notifications: scheduled reminders are kept and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NotificationManager
{
    static readonly List<(TimeSpan Delay, string Title, string Message)> pending = new List<(TimeSpan, string, string)>();

    public static IReadOnlyList<(TimeSpan Delay, string Title, string Message)> Pending { get { return pending; } }

    public static void Initialize() { Debug.Log("NotificationManager.Initialize()"); }

    public static void SetNotification(TimeSpan delay, string title, string message)
    {
        pending.Add((delay, title, message));
        Debug.Log("Notification in " + delay + ": " + title + " - " + message);
    }

    public static void CancelAllNotification() { pending.Clear(); }
}
