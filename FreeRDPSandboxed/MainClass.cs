/*
 * Starts the Cocoa app loop; an exception from startup or the loop is caught, and the process's
 * main window is asked to close.
 */
using System;
using System.Diagnostics;
using AppKit;

namespace FreeRDPSandboxed
{
    class MainClass
    {
        static void Main(string[] args)
        {
            try
            {
                NSApplication.Init();
                NSApplication.Main(args);
            }
            catch (Exception)
            {
                Process.GetCurrentProcess().CloseMainWindow();
            }
        }
    }
}
