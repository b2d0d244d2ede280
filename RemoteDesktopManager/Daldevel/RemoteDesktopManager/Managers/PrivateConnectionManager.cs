/*
 * Holds three small static helpers. PrivateConnectionManager describes the private vault as an XML
 * data source with a fixed ID and a file in the data folder, and caches its entries once Refresh
 * loads them. RepositoryManager keeps the current repository ID in memory, and JumpManager points
 * entries at an opened session as their jump host.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user's private vault: a local data source of its own.
    /// </summary>
    public static class PrivateConnectionManager
    {
        private static readonly Guid privateVaultID = new Guid("5b0f6a0e-2e43-4a53-9d59-6c1f0f1f6a11");

        public static bool IsLoaded { get; private set; }

        public static Connection[] Connections { get; private set; } = [];

        /// <summary>
        /// Builds a new object on each read, so state set on one instance isn't seen through the
        /// next; other code recognizes the vault by its ID.
        /// </summary>
        public static XmlConnectionDataSource DataSource => new XmlConnectionDataSource
        {
            ID = privateVaultID,
            Name = "Private Vault",
            FileName = Path.Combine(FileManager.DataDirectory, "PrivateVault.xml"),
            Context = { IsAdministrator = true },
        };

        public static void Refresh()
        {
            Connections = DataSource.LoadConnections().ToArray();
            IsLoaded = true;
        }
    }

    public static class RepositoryManager
    {
        public static Guid CurrentRepositoryID { get; private set; }

        /// <summary>
        /// Only server data sources divide their entries into repositories.
        /// </summary>
        public static bool IsSupported()
        {
            return false;
        }

        public static bool IsCurrentRepository(string dataSourceID, string repositoryID)
        {
            // An empty ID matches any repository; any other must parse as a GUID, or the Guid
            // constructor throws.
            return string.IsNullOrEmpty(repositoryID) || new Guid(repositoryID) == CurrentRepositoryID;
        }

        public static void ChangeRepository(Guid repositoryID)
        {
            CurrentRepositoryID = repositoryID;
        }
    }

    public static class JumpManager
    {
        /// <summary>
        /// The entries' sessions go through the opened multi-session entry.
        /// </summary>
        public static Connection[] ApplyJumpHost(OpenedConnection jumpConnection, Connection[] connections)
        {
            foreach (var connection in connections)
            {
                // Changes the given objects in place; the returned array is the same one that was
                // passed in.
                connection.JumpConnectionID = jumpConnection.ConnectionID;
            }
            return connections;
        }
    }
}
