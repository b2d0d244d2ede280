using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Tests.RemoteDesktopManager
{
    /// <summary>
    /// A current XML data source in the test's home, whose user may edit.
    /// </summary>
    public abstract class DataSourceFixture : HomeFixture
    {
        protected readonly XmlConnectionDataSource dataSource;

        protected DataSourceFixture()
        {
            dataSource = new XmlConnectionDataSource { Name = "Local", FileName = Path.Combine(home, "connections.xml") };
            dataSource.Context.AllowEdit = true;
            ConnectionManager.DataSource = dataSource;
        }

        protected Connection[] Save(params Connection[] connections)
        {
            foreach (var connection in connections)
            {
                dataSource.SaveConnection(connection);
            }
            return connections;
        }

        protected Connection Saved(Connection connection) => new XmlConnectionDataSource { FileName = dataSource.FileName }.LoadConnections().Single(c => c.ID == connection.ID);

        /// <summary>
        /// Runs the action as a batch: Setup once, then CanExecute and Execute for each entry.
        /// </summary>
        protected static List<BatchActionResult> Run(BaseBatchAction action, params Connection[] connections)
        {
            var parameter = action.Setup(connections);
            if (parameter == null)
            {
                return null;
            }
            return connections.Where(c => action.CanExecute(c, parameter)).Select(c => action.Execute(c, parameter)).ToList();
        }
    }
}
