using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class EngineCurrencyManager
    {
        /// <summary>
        /// The engine of the current data source.
        /// </summary>
        public static ConnectionEngine DataSourceEngine => new ConnectionEngine(ConnectionManager.DataSource);

        public static ConnectionEngine PrivateVaultEngine => new ConnectionEngine(PrivateConnectionManager.DataSource);

        public static ConnectionEngine EngineOrDefault(Connection connection)
        {
            return DataSourceEngine;
        }
    }
}
