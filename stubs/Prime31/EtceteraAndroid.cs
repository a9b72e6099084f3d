// Stand-in for Prime31's Etcetera plugin (Android): no device UI here, so alerts go unanswered and web pages stay closed; scheduled notifications are kept by id until cancelled.
using System;
using System.Collections.Generic;

public static class EtceteraAndroid
{
    static int lastNotificationId;

    /// <summary>The notifications scheduled and not cancelled: id to delay in seconds and title.</summary>
    public static readonly Dictionary<int, (long seconds, string title)> Scheduled = new Dictionary<int, (long, string)>();

    public static void showAlert(string title, string message, string positiveButton) { }

    public static void showWebView(string url) { }

    public static void openReviewPageInPlayStore(bool openInBrowser) { }

    public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
    {
        Scheduled[++lastNotificationId] = (secondsFromNow, title);
        return lastNotificationId;
    }

    public static void cancelNotification(int notificationId) { Scheduled.Remove(notificationId); }

    public static void cancelAllNotifications() { Scheduled.Clear(); }
}

public static class EtceteraAndroidManager
{
    public static event Action<string> alertButtonClickedEvent;
}
