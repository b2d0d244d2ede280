/*
 * Posts macOS user notifications for the trial reminder and for status messages, and sends
 * notification clicks back into the app. Initialize subscribes a handler on the default
 * notification center that reads the "action" number from a clicked notification and passes it to
 * ExecuteNotificationAction, then posts the trial reminder. Only BuyNow does anything: it opens
 * the purchase site tagged with the trial campaign.
 */
using AppKit;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TrayNotifierManager
    {
        public static void ExecuteNotificationAction(NotificationAction action)
        {
            if (action == NotificationAction.BuyNow)
            {
                TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteBuy, TrackingManager.CampaignTrial);
            }
        }

        public static void Initialize()
        {
            // Each call adds another handler, so Initialize should run once; a second call would
            // make every click run its action twice.
            NSUserNotificationCenter.DefaultUserNotificationCenter.DidActivateNotification += (sender, e) =>
            {
                // Notifications with no UserInfo or no numeric "action" are skipped, which covers
                // every one posted by ShowStatusToolTip.
                if (e.Notification.UserInfo?["action"] is NSNumber action)
                {
                    // The cast accepts any integer, and values other than BuyNow have no effect in
                    // ExecuteNotificationAction.
                    ExecuteNotificationAction((NotificationAction)action.Int32Value);
                }
            };
            // The handler is attached before the trial notice is posted, so a click on its button
            // is already handled.
            NotifyTrial();
        }

        /// <summary>
        /// Shows nothing unless the app is in trial mode. The action number stored under "action"
        /// is what lets a click map back to BuyNow.
        /// </summary>
        public static void NotifyTrial()
        {
            if (!RegistrationManager.IsTrial) return;

            var notification = new NSUserNotification();
            notification.Title = ApplicationManager.ApplicationName;
            notification.InformativeText = string.Format(MsgResources.TrialExpireInXDaysTrayNotifier, RegistrationManager.TrialRemainingDays);
            notification.HasActionButton = true;
            notification.ActionButtonTitle = UIResources.butBuy;
            notification.UserInfo = NSDictionary.FromObjectAndKey(NSNumber.FromInt32((int)NotificationAction.BuyNow), new NSString("action"));

            NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(notification);
        }

        /// <summary>
        /// isCredentials is not used; the notification has no action button.
        /// </summary>
        public static void ShowStatusToolTip(string title, string message, Drawing.Image image = null, bool isCredentials = false)
        {
            var notification = new NSUserNotification();
            
            notification.Title = title;
            notification.InformativeText = message;
            // The explicit cast assumes the image converts to NSImage.
            notification.ContentImage = (NSImage)image;

            notification.HasActionButton = false;

            NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(notification);
        }
    }
}
