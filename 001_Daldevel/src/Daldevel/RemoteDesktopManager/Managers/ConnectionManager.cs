using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionManager
    {
        /// <summary>
        /// The current data source.
        /// </summary>
        public static BaseConnectionDataSource DataSource { get; set; }

        public static DataSourceSettings DataSourceSettings => DataSource.Settings;

        /// <summary>
        /// The entry's host without a scheme, path or port.
        /// </summary>
        public static string ExtractHostName(Connection connection)
        {
            var host = connection.ConnectionType == ConnectionType.WebBrowser ? connection.WebBrowserUrl : connection.Host;
            if (string.IsNullOrEmpty(host))
            {
                return host;
            }

            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                return uri.Host;
            }

            return host.Split(':')[0];
        }
    }
}
