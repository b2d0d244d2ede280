/*
 * Resolves where the application's files live: the executable's folder, and a data folder under
 * HOME's Library/Application Support named after the application, with subfolders and fixed file
 * names inside it. Each folder property creates its folder on every read, so callers can write
 * into it without checking first. The file-name properties create only the data folder, never the
 * file.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Where the application keeps its files: its data folder is under the user's home.
    /// </summary>
    public static class FileManager
    {
        public static string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static string DataDirectory => Folder(Environment.GetEnvironmentVariable("HOME"), "Library", "Application Support", ApplicationManager.ApplicationName);

        public static string[] CurrentPlayListDirectories => [Folder(DataDirectory, "PlayLists")];

        public static string TempDirectory => Folder(DataDirectory, "Temp");

        public static string BackupDirectory => Folder(DataDirectory, "Backup");

        public static string CurrentSSLCertificateKnownHostFileName => Path.Combine(DataDirectory, "SslCertificateKnownHosts.xml");

        public static string OptionsFileName => Path.Combine(DataDirectory, "Options.xml");

        public static string OptionsSensitiveFileName => Path.Combine(DataDirectory, "OptionsSensitive.xml");

        public static string PolicyFileName => Path.Combine(DataDirectory, "Policy.xml");

        public static string DataSourcesFileName => Path.Combine(DataDirectory, "DataSources.xml");

        public static string LogFileName => Path.Combine(DataDirectory, "Application.log");

        /// <summary>
        /// Combines the parts and creates the whole chain of folders; CreateDirectory does nothing
        /// when the folder already exists.
        /// </summary>
        static string Folder(params string[] parts)
        {
            var path = Path.Combine(parts);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
