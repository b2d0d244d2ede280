// Stand-in for AppKit's NSApplication and NSApplicationDelegate: Main creates the entry assembly's
// "AppDelegate", tells it that launching finished, and runs a main loop of queued calls until
// Terminate, Ctrl-C or SIGTERM.
using System.Collections.Concurrent;
using System.Reflection;
using Foundation;
using Mono.Unix;
using Mono.Unix.Native;
using ObjCRuntime;

namespace AppKit
{
    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual bool ContinueUserActivity(NSApplication application, NSUserActivity userActivity, ContinueUserActivityRestorationHandler restorationHandler)
        {
            return false;
        }
    }

    public delegate void ContinueUserActivityRestorationHandler(NSObject[] restorableObjects);

    public class NSApplication : NSObject
    {
        static readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        static int mainThreadId;
        static bool running;

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        public NSAppearance Appearance { get; set; }

        public static void Init()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
        }

        public static void Main(string[] args)
        {
            var type = Assembly.GetEntryAssembly().GetTypes().First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == "AppDelegate");
            SharedApplication.Delegate = (NSApplicationDelegate)Activator.CreateInstance(type);
            // Ctrl-C and a plain kill terminate the application as its Quit menu would.
            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            new Thread(() =>
            {
                UnixSignal.WaitAny(signals);
                SharedApplication.Terminate(null);
            }) { IsBackground = true }.Start();
            running = true;
            SharedApplication.Delegate.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", null));
            foreach (var action in mainQueue.GetConsumingEnumerable())
            {
                action();
            }
        }

        /// <summary>
        /// Without a running main loop (a library, a test), the action runs on the calling thread.
        /// Otherwise the caller waits for the main loop to have run it, unless told not to wait.
        /// </summary>
        internal static void RunOnMainLoop(Action action, bool wait = true)
        {
            if (!running || Environment.CurrentManagedThreadId == mainThreadId)
            {
                action();
            }
            else if (!wait)
            {
                mainQueue.Add(action);
            }
            else
            {
                using var done = new ManualResetEventSlim();
                mainQueue.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public void Terminate(NSObject sender)
        {
            InvokeOnMainThread(() =>
            {
                Delegate?.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification", null));
                Environment.Exit(0);
            });
        }
    }

    public class NSAppearance : NSObject
    {
        public const string NameAqua = "NSAppearanceNameAqua";
        public const string NameDarkAqua = "NSAppearanceNameDarkAqua";

        NSAppearance(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static NSAppearance GetAppearance(string name) => new NSAppearance(name);
    }

    public class NSViewController : NSObject
    {
        protected NSViewController(NativeHandle handle) : base(handle)
        {
        }
    }
}
