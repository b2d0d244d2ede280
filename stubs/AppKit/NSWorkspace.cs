// Stand-in for AppKit's NSWorkspace: it finds applications in /Applications and ~/Applications, and
// its notification center posts NSWorkspaceDidTerminateApplicationNotification when a process on
// this machine exits.
using System.Diagnostics;
using Foundation;

namespace AppKit
{
    public class NSWorkspace : NSObject
    {
        const string TerminatedNotification = "NSWorkspaceDidTerminateApplicationNotification";

        Thread watcher;

        NSWorkspace()
        {
            NotificationCenter.ObserverAdded += name =>
            {
                if (name == TerminatedNotification && watcher == null)
                {
                    watcher = new Thread(WatchProcesses) { IsBackground = true };
                    watcher.Start();
                }
            };
        }

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter();

        /// <summary>
        /// The application's bundle in /Applications or ~/Applications, or null.
        /// </summary>
        public string FullPathForApplication(string appName)
        {
            return new[] { "/Applications", Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Applications") }
                .Select(folder => Path.Combine(folder, appName + ".app"))
                .FirstOrDefault(path => File.Exists(path) || Directory.Exists(path));
        }

        void WatchProcesses()
        {
            var running = new HashSet<int>(Process.GetProcesses().Select(p => p.Id));
            while (true)
            {
                Thread.Sleep(500);
                var now = new HashSet<int>(Process.GetProcesses().Select(p => p.Id));
                foreach (var id in running.Except(now))
                {
                    // Gives only the process identifier, as a string; AppKit's notification
                    // carries the terminated NSRunningApplication under NSWorkspaceApplicationKey.
                    var userInfo = new NSMutableDictionary { ["NSApplicationProcessIdentifier"] = new NSString(id.ToString()) };
                    NotificationCenter.PostNotification(new NSNotification(TerminatedNotification, userInfo));
                }
                running = now;
            }
        }
    }
}
