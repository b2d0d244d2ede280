using AppKit;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class Application
    {
        private static NSTimer tickTimer;

        /// <summary>
        /// Raised once a second on the main thread after StartTick.
        /// </summary>
        public static event Action Tick;

        public static void StartTick()
        {
            tickTimer = NSTimer.CreateRepeatingScheduledTimer(1, _ => Tick?.Invoke());
        }

        public static void Shutdown()
        {
            NSApplication.SharedApplication.Terminate(null);
        }
    }
}
