using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ImportExportManager
    {
        /// <summary>
        /// Saves the exported entries under the group in the current data source; an entry whose ID
        /// is there already gets a new one. Null when the text is not an export.
        /// </summary>
        public static ImportResult ImportFromRDMString(string group, string xml)
        {
            if (SerializationManager.LoadObjectFromString(xml, typeof(RDMExport), true, null) is not RDMExport export)
            {
                return null;
            }

            var existing = new HashSet<Guid>(ConnectionManager.DataSource.LoadConnections().Select(c => c.ID));
            foreach (var connection in export.Connections)
            {
                if (existing.Contains(connection.ID))
                {
                    connection.ID = Guid.NewGuid();
                }
                connection.Group = string.Join("\\", new[] { group, connection.Group }.Where(g => !string.IsNullOrEmpty(g)));
                EngineCurrencyManager.DataSourceEngine.SaveConnection(connection);
            }

            return new ImportResult { Connections = export.Connections, Added = export.Connections };
        }

        public static void ShowImportStatus(ImportResult result, ImportMode mode)
        {
            TrayNotifierManager.ShowStatusToolTip(ApplicationManager.ApplicationName, string.Format(MsgResources.XEntriesImported, result.Added.Length));
        }
    }
}
