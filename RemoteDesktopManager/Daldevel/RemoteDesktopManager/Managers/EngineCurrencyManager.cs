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

        /// <summary>
        /// The engine of the entry's own data source: the private vault, or an open data source;
        /// else the current one.
        /// </summary>
        public static ConnectionEngine EngineOrDefault(Connection connection)
        {
            if (connection?.DataSourceID == PrivateConnectionManager.DataSource.ID)
            {
                return PrivateVaultEngine;
            }

            var dataSource = DataSourceManager.DataSources.FirstOrDefault(d => d.ID == connection?.DataSourceID);
            return dataSource == null ? DataSourceEngine : new ConnectionEngine(dataSource);
        }
    }
}
