using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.Business.BackupManagement
{
    public static class BackupManager
    {
        /// <summary>
        /// Copies each local data source file that changed since its last backup into the backup
        /// folder.
        /// </summary>
        public static void ForcePendingBackup()
        {
            foreach (var dataSource in DataSourceManager.DataSources.OfType<XmlConnectionDataSource>().Where(d => File.Exists(d.FileName)))
            {
                var backup = Path.Combine(FileManager.BackupDirectory, dataSource.ID + ".xml");
                if (!File.Exists(backup) || File.GetLastWriteTimeUtc(backup) < File.GetLastWriteTimeUtc(dataSource.FileName))
                {
                    File.Copy(dataSource.FileName, backup, true);
                }
            }
        }
    }
}
