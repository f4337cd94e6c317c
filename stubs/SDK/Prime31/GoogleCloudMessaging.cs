// Stand-in for Prime31's Google Cloud Messaging plugin (GoogleCloudMessaging, GoogleCloudMessagingManager): no push service.
using System;
using Prime31;

/// <summary>
/// There is no push service: registration fails through GoogleCloudMessagingManager a frame later,
/// there are never queued notifications, and there is nothing to cancel.
/// </summary>
public static class GoogleCloudMessaging
{
    public static void checkForNotifications()
    {
    }

    public static void cancelAll()
    {
    }

    public static void register(string gcmSenderId)
    {
        AbstractManager.Post(delegate { GoogleCloudMessagingManager.RaiseRegistrationFailed("SERVICE_NOT_AVAILABLE"); });
    }
}

public class GoogleCloudMessagingManager : AbstractManager
{
    public static event Action<string> registrationSucceededEvent;
    public static event Action<string> registrationFailedEvent;

    internal static void RaiseRegistrationFailed(string error)
    {
        if (registrationFailedEvent != null)
            registrationFailedEvent(error);
    }
}
