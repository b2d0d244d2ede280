/*
 * Keeps the macOS Spotlight index in step with the app's connections, and opens the matching
 * connection when a Spotlight result is chosen. LoadItemInSpotlight copies the connection lists,
 * clears the index, builds one item per indexable connection keyed by its ID, and indexes them on
 * the UI thread. It also keeps the finished list in searchableItems. LockApplication removes the
 * app's domain from the index, and UnlockApplication re-indexes that kept list without rebuilding
 * it. ContinueUserActivity reads the item identifier back from the activity and turns it into a
 * connection.
 */
using CoreSpotlight;
using Foundation;
using Daldevel.RemoteDesktopManager.Business;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SpotlightManager
    {
        public static void ContinueUserActivity(NSUserActivity userActivity)
        {
            // The identifier is the connection ID string set when the item was built, so it can be
            // passed straight to FindConnection. A null UserInfo gives a null id, and nothing
            // opens.
            var id = userActivity.UserInfo?["kCSSearchableItemActivityIdentifier"].Description;

            if (!string.IsNullOrEmpty(id))
            {
                // A result left in the index by a deleted or unloaded connection opens nothing.
                var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(id);
                if (connection == null)
                {
                    return;
                }

                // Switches the view to Connections first, so the connection opens in the
                // connection view.
                if (Kernel.UIService.ViewMode != ViewMode.Connections)
                {
                    Kernel.UIService.ViewMode = ViewMode.Connections;
                }

                if (RepositoryManager.IsSupported())
                {
                    // A result can point to a connection in another repository, so that repository
                    // is made current before the connection opens.
                    if (!RepositoryManager.IsCurrentRepository(ConnectionManager.DataSource.ID.ToString(), connection.RepositoryID))
                    {
                        RepositoryManager.ChangeRepository(new System.Guid(connection.RepositoryID));
                    }
                }     

                // A credential entry opens the password view only when viewing its password is
                // allowed. Otherwise it goes on to OpenConnection like any other type.
                if (connection.ConnectionType == ConnectionType.Credential && ActionManager.CanViewPassword(connection, true))
                {
                    Kernel.ActionService.ViewPassword(connection, EngineCurrencyManager.EngineOrDefault(connection));
                    return;
                }
                
                ActionManager.OpenConnection(connection, new OpenConnectionParameter(OpenConnectionMode.Default));            
                
                
            }
        }

        public static async void LoadItemInSpotlight()
        {
            // Each rebuild fills its own list and keeps it only when done, so a rebuild running at
            // the same time, or UnlockApplication, never sees a list being filled.
            var items = new List<CSSearchableItem>();

            var connections = new List<Connection>();
            // The lists are copied on the calling thread before Task.Run, so the loop works on a
            // fixed snapshot. Private connections are added only when they are loaded.
            connections.AddRange(ConnectionManager.Connections);

            if (PrivateConnectionManager.IsLoaded)
            {
                connections.AddRange(PrivateConnectionManager.Connections);
            }

            await System.Threading.Tasks.Task.Run(() =>
            {
                // Clears every item the app has in the index, so results for removed connections
                // go away. Errors are only logged.
                CSSearchableIndex.DefaultSearchableIndex.DeleteAll((error) =>
                {
                    if (error != null)
                        LogManager.LogSilentError(error.LocalizedDescription + " " + error.LocalizedFailureReason, true);
                });

                foreach (var connection in connections)
                {
                    // Only the types listed here are excluded. Every other type is indexed,
                    // including any type added later.
                    var isSpotlightWorthy = connection.ConnectionType != ConnectionType.Document &&
                                            connection.ConnectionType != ConnectionType.Snippet &&
                                            connection.ConnectionType != ConnectionType.PortForwarding &&
                                            connection.ConnectionType != ConnectionType.Chain &&
                                            connection.ConnectionType != ConnectionType.Sql &&
                                            connection.ConnectionType != ConnectionType.Sftp &&
                                            connection.ConnectionType != ConnectionType.VNC &&
                                            connection.ConnectionType != ConnectionType.Ssh &&
                                            connection.ConnectionType != ConnectionType.SshShell &&
                                            connection.ConnectionType != ConnectionType.MultiExec &&
                                            connection.ConnectionType != ConnectionType.Phantom
                                            ;

                    if (isSpotlightWorthy)
                    {
                        var attributes = new CSSearchableItemAttributeSet();
                        attributes.Title = connection.Name;
                        attributes.ContentDescription = ConnectionManager.GetConnectionPath(connection);

                        // The unique identifier is the connection ID, which ContinueUserActivity
                        // reads back. The domain string must match the one in LockApplication. A
                        // DistantFuture expiration keeps items from expiring.
                        var connectionItem = new CSSearchableItem(connection.ID.ToString(), "com.daldevel.remotedesktopmanager", attributes);
                        connectionItem.ExpirationDate = NSDate.DistantFuture;

                        items.Add(connectionItem);

                    }
                }

                // Kept so that UnlockApplication can re-index without building the items again.
                searchableItems = items;

                // Indexing is sent through UIService.Invoke after the items are built on the
                // background task.
                Kernel.UIService.Invoke(() =>
                {
                    CSSearchableIndex.DefaultSearchableIndex.Index(items.ToArray(), (error) =>
                    {
                        if (error != null)
                            LogManager.LogSilentError(error.LocalizedDescription + " " + error.LocalizedFailureReason, true);
                    });
                });
            });
        }

        private static List<CSSearchableItem> searchableItems = new List<CSSearchableItem>();


        public static void LockApplication()
        {
            // Removes only the items in this domain. The call is not awaited.
            CSSearchableIndex.DefaultSearchableIndex.DeleteWithDomainAsync(new string[] { "com.daldevel.remotedesktopmanager" });
        }

        public static void UnlockApplication()
        {
            // Re-indexes the last list LoadItemInSpotlight finished. If no rebuild has finished,
            // the list is empty and nothing is indexed.
            CSSearchableIndex.DefaultSearchableIndex.Index(searchableItems.ToArray(), (error) =>
            {
                if (error != null)
                    LogManager.LogSilentError(error.LocalizedDescription + " " + error.LocalizedFailureReason, true);
            });
        }


    }
}
