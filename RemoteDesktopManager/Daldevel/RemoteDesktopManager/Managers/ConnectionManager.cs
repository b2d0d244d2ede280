/*
 * Routes operations on the entries of the current data source. Opening sends play list entries to
 * PlayListManager and every other entry to OpenedConnectionManager, and ExtractHostName cuts an
 * entry's address down to a bare host. DataSource is shared static state set from outside.
 * Connections reloads from it on every read and is empty while it is null, whereas
 * DataSourceSettings reads it without a null check.
 */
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

        /// <summary>
        /// Unlike Connections, this has no null check, so reading it before DataSource is set
        /// throws NullReferenceException.
        /// </summary>
        public static DataSourceSettings DataSourceSettings => DataSource.Settings;

        /// <summary>
        /// The entries of the current data source.
        /// </summary>
        public static Connection[] Connections => DataSource?.LoadConnections().ToArray() ?? [];

        public static string GetConnectionPath(Connection connection)
        {
            return connection.GetNameFull();
        }

        /// <summary>
        /// A play list entry opens its list; any other entry opens as a session.
        /// </summary>
        public static void OpenConnection(Connection connection, OpenConnectionParameter parameter)
        {
            if (connection.ConnectionType == ConnectionType.PlayList)
            {
                PlayListManager.ExecutePlayList(connection.PlayList.ConnectionPlayList, parameter.OpenConnectionMode);
            }
            else
            {
                OpenedConnectionManager.Open(connection, parameter);
            }
        }

        public static void OpenConnections(Connection[] connections, OpenConnectionParameter parameter, bool checkDataSource)
        {
            // The entries open one after another, in array order, all with the same parameter.
            foreach (var connection in connections)
            {
                OpenConnection(connection, parameter);
            }
        }

        public static void CloseConnection(Connection connection)
        {
            OpenedConnectionManager.Close(connection);
        }

        /// <summary>
        /// The entry's host without a scheme, path or port.
        /// </summary>
        public static string ExtractHostName(Connection connection)
        {
            // This picks the field that holds the address for the entry's type, and falls back to
            // Host for any other type.
            var host = connection.ConnectionType switch
            {
                ConnectionType.WebBrowser => connection.WebBrowserUrl,
                ConnectionType.TerminalAuto or ConnectionType.TerminalLocal or ConnectionType.TerminalSSHShell or ConnectionType.TerminalTelnet => connection.Terminal.Host,
                ConnectionType.Putty => connection.Putty.Host,
                ConnectionType.ITerm => connection.ITerm.Host,
                _ => connection.Host
            };
            if (string.IsNullOrEmpty(host))
            {
                return host;
            }

            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                return uri.Host;
            }

            // Text such as "server01:3389" can parse as a URI with scheme "server01" and an empty
            // host, so the check above fails and this split gives "server01".
            return host.Split(':')[0];
        }
    }
}
