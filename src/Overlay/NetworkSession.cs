namespace Overlay;

/// <summary>
/// The name the message handlers and the board reach the floating status notes by: each of its
/// accessors is NotificationHub.Instance.
/// </summary>
public static class NetworkSession
{
    public static NotificationHub GetInstance() => NotificationHub.Instance;

    public static NotificationHub Instance() => NotificationHub.Instance;

    public static NotificationHub Current() => NotificationHub.Instance;
}
