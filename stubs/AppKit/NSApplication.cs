// Stand-in for AppKit's NSApplication and NSApplicationDelegate: Main creates the entry assembly's
// "AppDelegate", tells it that launching finished, and runs a main loop of queued calls until
// Terminate or Ctrl-C.
using System.Collections.Concurrent;
using System.Reflection;
using Foundation;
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
    }

    public class NSApplication : NSObject
    {
        static readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        static int mainThreadId;

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        public static void Init()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
        }

        public static void Main(string[] args)
        {
            var type = Assembly.GetEntryAssembly().GetTypes().First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == "AppDelegate");
            SharedApplication.Delegate = (NSApplicationDelegate)Activator.CreateInstance(type);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                SharedApplication.Terminate(null);
            };
            SharedApplication.Delegate.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", null));
            foreach (var action in mainQueue.GetConsumingEnumerable())
            {
                action();
            }
        }

        internal static void RunOnMainLoop(Action action)
        {
            if (Environment.CurrentManagedThreadId == mainThreadId)
            {
                action();
            }
            else
            {
                mainQueue.Add(action);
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

    public class NSViewController : NSObject
    {
        protected NSViewController(NativeHandle handle) : base(handle)
        {
        }
    }
}
