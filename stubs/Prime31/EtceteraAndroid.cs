// Stand-in for Prime31's Etcetera plugin (Android): no device UI here, so alerts go unanswered and web pages stay closed; scheduled notifications get ids.
using System;

public static class EtceteraAndroid
{
    static int lastNotificationId;

    public static void showAlert(string title, string message, string positiveButton) { }

    public static void showWebView(string url) { }

    public static void openReviewPageInPlayStore(bool openInBrowser) { }

    public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
    {
        return ++lastNotificationId;
    }

    public static void cancelNotification(int notificationId) { }

    public static void cancelAllNotifications() { }
}

public static class EtceteraAndroidManager
{
    public static event Action<string> alertButtonClickedEvent;
}
