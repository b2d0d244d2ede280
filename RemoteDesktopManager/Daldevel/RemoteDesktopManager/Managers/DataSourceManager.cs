using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceManager
    {
        public static List<BaseConnectionDataSource> DataSources { get; } = [];

        public static BaseConnectionDataSource CurrentUIDataSource => ConnectionManager.DataSource;

        public static bool IsHub => ConnectionManager.DataSource is HubConnectionDataSource or HubPersonalConnectionDataSource;

        public static string DBID => ConnectionManager.DataSource.ID.ToString();

        /// <summary>
        /// The user settings are kept with the data sources, in their list file.
        /// </summary>
        public static void SaveUserSettings(ConnectionEngine engine)
        {
            var exporter = new DataSourceExporter();
            foreach (var dataSource in DataSources)
            {
                exporter.DataSourceList.Add(dataSource);
            }
            SerializationManager.SaveObjectToFile(FileManager.DataSourcesFileName, exporter);
        }

        /// <summary>
        /// Opens the data sources that the list file names. At the first start, the list gets one
        /// local data source, whose user is its administrator.
        /// </summary>
        public static void Open()
        {
            var exporter = SerializationManager.LoadObjectFromFile<DataSourceExporter>(FileManager.DataSourcesFileName, true);
            if (exporter == null)
            {
                exporter = new DataSourceExporter();
                var local = new XmlConnectionDataSource { Name = "Local", FileName = Path.Combine(FileManager.DataDirectory, "Connections.xml") };
                local.Context.UserName = Environment.UserName;
                local.Context.IsAdministrator = true;
                exporter.DataSourceList.Add(local);
                SerializationManager.SaveObjectToFile(FileManager.DataSourcesFileName, exporter);
            }

            DataSources.AddRange(exporter.DataSourceList);
        }
    }
}
