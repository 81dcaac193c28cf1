// Stand-in for OneSignal's Unity SDK: there is no push service here, so it keeps the notification-opened
// handler and delivers nothing.
namespace OneSignalPush.MiniJSON
{
}

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption
    {
        Notification
    }

    public static OSInFocusDisplayOption inFocusDisplayType;
    public static NotificationOpened notificationOpened;

    public static Builder StartInit(string appId) => new Builder();

    public class Builder
    {
        NotificationOpened handler;

        public Builder HandleNotificationOpened(NotificationOpened handler)
        {
            this.handler = handler;
            return this;
        }

        public void EndInit() => notificationOpened = handler;
    }
}

public class OSNotificationOpenedResult
{
}
