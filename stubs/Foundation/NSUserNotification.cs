// Stand-in for Foundation's NSUserNotification and NSUserNotificationCenter: a delivered notice is
// printed and kept. A click on a notice, which only the system makes, raises DidActivateNotification.
using AppKit;

namespace Foundation
{
    public class NSUserNotification : NSObject
    {
        public string Title { get; set; }

        public string InformativeText { get; set; }

        public bool HasActionButton { get; set; }

        public string ActionButtonTitle { get; set; }

        public NSDictionary UserInfo { get; set; }

        public NSImage ContentImage { get; set; }
    }

    public class NSUserNotificationCenter : NSObject
    {
        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        /// <summary>
        /// A plain list that grows with each delivery, while Foundation's DeliveredNotifications is
        /// a read-only array from which the system drops notices the user removes.
        /// </summary>
        public List<NSUserNotification> DeliveredNotifications { get; } = new List<NSUserNotification>();

        public event EventHandler<UNCDidActivateNotificationEventArgs> DidActivateNotification;

        public void DeliverNotification(NSUserNotification notification)
        {
            Console.WriteLine("[notice] {0}: {1}{2}", notification.Title, notification.InformativeText, notification.HasActionButton ? " [" + notification.ActionButtonTitle + "]" : string.Empty);
            DeliveredNotifications.Add(notification);
        }
    }

    public class UNCDidActivateNotificationEventArgs : EventArgs
    {
        public UNCDidActivateNotificationEventArgs(NSUserNotification notification)
        {
            Notification = notification;
        }

        public NSUserNotification Notification { get; }
    }
}
