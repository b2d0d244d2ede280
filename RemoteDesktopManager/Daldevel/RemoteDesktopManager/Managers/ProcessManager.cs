using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ProcessManager
    {
        /// <summary>
        /// Starts the program and, when asked, waits for it up to the timeout in milliseconds (0
        /// for no limit).
        /// </summary>
        public static Process Start(string fileName, string arguments, bool waitForExit, bool useShellExecute, int timeout, bool createNoWindow)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = useShellExecute, CreateNoWindow = createNoWindow });
            if (waitForExit)
            {
                process.WaitForExit(timeout > 0 ? timeout : -1);
            }
            return process;
        }
    }
}
