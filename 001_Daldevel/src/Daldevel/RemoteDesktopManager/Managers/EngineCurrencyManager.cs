using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class EngineCurrencyManager
    {
        /// <summary>
        /// The engine of the current data source.
        /// </summary>
        public static DataSourceEngine DataSourceEngine => new DataSourceEngine(ConnectionManager.DataSource);

        public static DataSourceEngine EngineOrDefault(Connection connection)
        {
            return DataSourceEngine;
        }
    }
}
