using Daldevel.RemoteDesktopManager.Business;
using Foundation;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// The main window: the entry list of the current data source.
    /// </summary>
    public class FrmMain : NSObject
    {
        public List<Connection> Connections { get; private set; } = [];

        public Connection[] SelectedConnections { get; private set; } = [];

        public void SelectConnection(Connection connection)
        {
            SelectedConnections = [connection];
        }

        public void SelectConnections(Connection[] connections, bool focus)
        {
            SelectedConnections = connections;
        }

        /// <summary>
        /// Reloads the entry list; the list is always reloaded whole.
        /// </summary>
        public void RefreshView(bool fullRefresh)
        {
            Connections = ConnectionManager.DataSource?.LoadConnections() ?? [];
        }
    }
}
