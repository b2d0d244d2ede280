/*
 * Entry point: initialises AppKit, then hands control to its main loop.
 */
using AppKit;

namespace RemoteDesktopManager
{
    class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
