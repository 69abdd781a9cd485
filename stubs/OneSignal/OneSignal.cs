// Stand-in for OneSignal (push notifications): keeps the handlers set at init; nothing goes over the network, and a test delivers notifications (not OneSignal's code).
using System;
using System.Collections.Generic;

public class OSNotificationPayload
{
    public string body;
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
    public OneSignal.OSInFocusDisplayOption displayType;
}

public class OSNotificationAction
{
    public string actionID;
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
    public OSNotificationAction action;
}

public static class OneSignal
{
    public enum LOG_LEVEL
    {
        NONE,
        FATAL,
        ERROR,
        WARN,
        INFO,
        DEBUG,
        VERBOSE
    }

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public delegate void NotificationReceived(OSNotification notification);
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void IdsAvailableCallback(string playerID, string pushToken);
    public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
    public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

    public class UnityBuilder
    {
        internal NotificationReceived received;
        internal NotificationOpened opened;
        internal OSInFocusDisplayOption displayOption = OSInFocusDisplayOption.InAppAlert;

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            received = handler;
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            opened = handler;
            return this;
        }

        public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption option)
        {
            displayOption = option;
            return this;
        }

        public void EndInit()
        {
            current = this;
        }
    }

    private static UnityBuilder current;
    // A local id for this device: no server hands one out here.
    private static readonly string playerId = Guid.NewGuid().ToString("N");

    public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel)
    {
    }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder();
    }

    public static void RegisterForPushNotifications()
    {
    }

    // Answers at once with the local id and no push token (there is no push service).
    public static void IdsAvailable(IdsAvailableCallback callback)
    {
        callback(playerId, null);
    }

    // Answered as failed: there is no network.
    public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess onSuccess, OnPostNotificationFailure onFailure)
    {
        if (onFailure != null)
        {
            onFailure(new Dictionary<string, object> { { "error", "no network: the notification was not sent" } });
        }
    }

    // host: delivers a received notification to the handler set at init; false when there is none.
    public static bool TestReceiveNotification(string body, Dictionary<string, object> additionalData)
    {
        if (current == null || current.received == null)
        {
            return false;
        }
        current.received(MakeNotification(body, additionalData));
        return true;
    }

    // host: delivers an opened notification to the handler set at init; false when there is none.
    public static bool TestOpenNotification(string body, Dictionary<string, object> additionalData, string actionID)
    {
        if (current == null || current.opened == null)
        {
            return false;
        }
        OSNotificationOpenedResult result = new OSNotificationOpenedResult();
        result.notification = MakeNotification(body, additionalData);
        result.action = new OSNotificationAction();
        result.action.actionID = actionID;
        current.opened(result);
        return true;
    }

    private static OSNotification MakeNotification(string body, Dictionary<string, object> additionalData)
    {
        OSNotification notification = new OSNotification();
        notification.displayType = current.displayOption;
        notification.payload = new OSNotificationPayload();
        notification.payload.body = body;
        notification.payload.additionalData = additionalData;
        return notification;
    }
}
