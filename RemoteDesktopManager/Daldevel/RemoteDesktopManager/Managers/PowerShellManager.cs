namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PowerShellManager
    {
        /// <summary>
        /// Whether the application is hosted by its PowerShell module, which is not part of this
        /// build.
        /// </summary>
        public static bool IsPowerShell => false;
    }
}
