using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business;

public static class BusinessHelper
{
    /// <summary>
    /// Runs the command line through /bin/sh after the delay (seconds), and waits for it up to the
    /// timeout (seconds, 0 for no limit) when asked. The default working directory is the user's
    /// home. Elevation, hiding and pausing have no meaning for a shell command here.
    /// </summary>
    public static void RunCommandLine(string commandLine, bool useDefaultWorkingDirectory, string workingDirectory, bool waitForExit, int timeout, bool runAsAdmin, bool hidden, bool pause, int waitBeforeStart)
    {
        Thread.Sleep(TimeSpan.FromSeconds(waitBeforeStart));

        var info = new ProcessStartInfo("/bin/sh")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            WorkingDirectory = useDefaultWorkingDirectory ? Environment.GetEnvironmentVariable("HOME") : workingDirectory ?? string.Empty,
        };
        using var process = Process.Start(info);
        process.StandardInput.WriteLine(commandLine);
        process.StandardInput.Close();

        if (waitForExit)
        {
            process.WaitForExit(timeout > 0 ? timeout * 1000 : -1);
        }
    }
}
