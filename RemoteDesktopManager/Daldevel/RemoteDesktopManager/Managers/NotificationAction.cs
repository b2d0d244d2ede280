/*
 * Enum of actions a notification can carry: none or buy now.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum NotificationAction
    {
        None,
        BuyNow
    }
}
