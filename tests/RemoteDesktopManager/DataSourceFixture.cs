using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Tests.RemoteDesktopManager
{
    /// <summary>
    /// A current XML data source in a folder of its own, with the console answering dialogs.
    /// </summary>
    public abstract class DataSourceFixture : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid());
        protected readonly XmlConnectionDataSource dataSource;
        protected readonly StringWriter output = new StringWriter();

        protected DataSourceFixture()
        {
            Directory.CreateDirectory(folder);
            dataSource = new XmlConnectionDataSource { Name = "Local", FileName = Path.Combine(folder, "connections.xml") };
            dataSource.Context.AllowEdit = true;
            ConnectionManager.DataSource = dataSource;
            Console.SetOut(output);
            Answer("");
        }

        protected static void Answer(string lines) => Console.SetIn(new StringReader(lines));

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

        public void Dispose()
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Directory.Delete(folder, true);
        }
    }
}
