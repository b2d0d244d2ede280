using AppKit;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class InstallationPathService
    {
        /// <summary>
        /// The path of the installed application of that name, or null.
        /// </summary>
        public static string GetFullPathForApplication(string applicationName)
        {
            return NSWorkspace.SharedWorkspace.FullPathForApplication(applicationName);
        }
    }
}
