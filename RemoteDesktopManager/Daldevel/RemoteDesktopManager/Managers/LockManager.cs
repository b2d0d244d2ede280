using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LockManager
    {
        /// <summary>
        /// Locks the current data source by logging it off.
        /// </summary>
        public static void DisconnectDataSource(AutoDisconnectState reason)
        {
            ConnectionManager.DataSource?.Logoff(true, true);
            SpotlightManager.LockApplication();
        }
    }
}
