/*
 * Serves a list of strings one paste at a time. Each pasteboard item only promises a string; when
 * a reader asks for it, ProvideDataForType hands over the next queued value, and WriteNext posts a
 * fresh promise for the one after. The timer set in SetPasteOnceClipboardData clears the
 * pasteboard if values remain when it fires.
 */
using AppKit;
using Foundation;

namespace Daldevel.RemoteDesktopManager.UI
{
    /// <summary>
    /// Puts values on the pasteboard to be pasted once each, in order; whatever is left is cleared
    /// after the delay.
    /// </summary>
    public class ExtendedPasteboard : NSObject, INSPasteboardItemDataProvider
    {
        private const string stringPasteboardType = "NSStringPboardType";

        private Queue<string> values = new Queue<string>();
        private NSTimer clearTimer;

        public void SetPasteOnceClipboardData(string[] values, int delay)
        {
            this.values = new Queue<string>(values);
            // Stops an earlier timer so that it cannot clear the new values.
            clearTimer?.Invalidate();
            WriteNext();
            clearTimer = NSTimer.CreateScheduledTimer(delay, _ =>
            {
                if (this.values.Count > 0)
                {
                    this.values.Clear();
                    NSPasteboard.GeneralPasteboard.ClearContents();
                }
            });
        }

        public void ProvideDataForType(NSPasteboard pasteboard, NSPasteboardItem item, string type)
        {
            // Dequeue throws on an empty queue; WriteNext posts an item only while values remain.
            item.SetStringForType(values.Dequeue(), type);
            WriteNext();
        }

        public void FinishedWithDataProvider(NSPasteboard pasteboard)
        {
        }

        private void WriteNext()
        {
            // Clearing first drops the item just read, so the next item is the only one left.
            NSPasteboard.GeneralPasteboard.ClearContents();
            if (values.Count > 0)
            {
                var item = new NSPasteboardItem();
                item.SetDataProviderForTypes(this, [stringPasteboardType]);
                NSPasteboard.GeneralPasteboard.WriteObjects([item]);
            }
        }
    }
}
