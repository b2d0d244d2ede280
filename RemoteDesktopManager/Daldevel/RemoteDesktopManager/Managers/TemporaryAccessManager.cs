using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TemporaryAccessManager
    {
        /// <summary>
        /// Granted while the data source's user holds an unexpired grant of the right on the entry.
        /// </summary>
        public static TemporaryAccessResult ValidateTemporaryAccess(Connection connection, SecurityRoleRight right, bool prompt = false, bool silent = false, bool refresh = false, ConnectionEngine engine = null)
        {
            engine ??= EngineCurrencyManager.EngineOrDefault(connection);
            var granted = engine.DataSource.Context.TemporaryAccesses.Any(a => a.ConnectionID == connection.ID && a.Right == right && a.Until > DateTime.Now);
            return granted ? TemporaryAccessResult.Granted : TemporaryAccessResult.Denied;
        }
    }
}
