// Stand-in for Foundation's NSTimer: a timer fires on the main loop.
namespace Foundation
{
    public class NSTimer : NSObject
    {
        readonly Timer timer;

        NSTimer(double seconds, bool repeats, Action<NSTimer> action)
        {
            var period = TimeSpan.FromSeconds(seconds);
            // Fires on the main loop, whereas Foundation fires a scheduled timer on its creating
            // thread's run loop.
            timer = new Timer(_ => AppKit.NSApplication.RunOnMainLoop(() => action(this), false), null, period, repeats ? period : Timeout.InfiniteTimeSpan);
        }

        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => new NSTimer(seconds, true, action);

        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> action) => new NSTimer(seconds, false, action);

        public bool IsValid { get; private set; } = true;

        public void Invalidate()
        {
            IsValid = false;
            timer.Dispose();
        }

        public void Dispose() => timer.Dispose();
    }
}
