/*
 * Stores connection play lists as XML files in the play list directories and loads, saves,
 * renames, deletes, selects and runs them. A name is turned into one candidate path per directory:
 * reads take the first file that exists, while saves and deletes always use the first directory's
 * path. ExecutePlayList is the entry point for running a list and routes to Execute, which opens
 * each entry in turn with a pause between them, or to ExecuteAgainstOpened, which replays the list
 * through every connected multi-SSH session. The static openedPlayLists list is shared by nested
 * Execute calls and is cleared only by the outermost one. SaveOpenedConnections writes the
 * embedded sessions under the reserved LastOpened name, and OpenPlayListOnStartup falls back to
 * that list when the default play list is unset or cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PlayListManager
    {
        /// <summary>
        /// Reserved file name used by SaveOpenedConnections and OpenPlayListOnStartup; IsExcluded
        /// hides it from GetPlayListNames, though GetPlayLists still loads it.
        /// </summary>
        public const string LastOpenedTabPlayListName = "LastOpened";

        /// <summary>
        /// Sentinel value of Options.DefaultPlayList that makes OpenPlayListOnStartup open nothing
        /// at all, not even the LastOpened list.
        /// </summary>
        public const string NoDefaultPlayListID = "3177799C-4367-4EB7-8100-6C725091BD12";

        /// <summary>
        /// Play lists currently being run by Execute, nested ones included; a play-list connection
        /// whose list is already here is skipped, which stops a list that contains itself from
        /// recursing.
        /// </summary>
        private static readonly List<ConnectionPlayList> openedPlayLists =
            new List<ConnectionPlayList>();

        public static bool Loaded { get; private set; }

        /// <summary>
        /// Returns a new play list with copied entries and the same metadata; with
        /// resetDataSourceID every entry is pointed at the current data source, so Execute,
        /// ClosePlayList and OpenPlayListOnStartup, which skip entries from other data sources,
        /// will act on them.
        /// </summary>
        public static ConnectionPlayList ClonePlayList(ConnectionPlayList connectionPlayList,
            bool resetDataSourceID)
        {
            // The entries are copied, so resetting their data source leaves the original's alone.
            ConnectionPlayList clone = new ConnectionPlayList(connectionPlayList.Name,
                connectionPlayList.List.Select(item => new ConnectionPlayListItem(item.DataSourceID, item.ConnectionID, item.OpenConnectionMode, item.GroupMain, item.TabPageIndex)).ToArray());

            clone.Description = connectionPlayList.Description;
            clone.WaitTime = connectionPlayList.WaitTime;
            clone.MacroExecutionMode = connectionPlayList.MacroExecutionMode;
            clone.ImageName = connectionPlayList.ImageName;
            clone.Image = connectionPlayList.Image;
            clone.ImageMD5 = connectionPlayList.ImageMD5;

            if (resetDataSourceID)
                foreach (var item in clone.List)
                    item.DataSourceID = ConnectionManager.DataSource.ID;

            return clone;
        }

        /// <summary>
        /// Closes only those entries that belong to the current data source and are open now; a
        /// null list, a missing connection or a closed one is silently skipped.
        /// </summary>
        public static void ClosePlayList(ConnectionPlayList playList)
        {
            if (playList == null) return;

            foreach (var connectionPlayListItem in playList.List)
                if (connectionPlayListItem.DataSourceID == ConnectionManager.DataSource.ID)
                {
                    var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(
                        connectionPlayListItem.ConnectionID);
                    if (connection != null && OpenedConnectionManager.IsOpened(connection))
                        ConnectionManager.CloseConnection(connection);
                }
        }

        /// <summary>
        /// Deletes only the file in the first directory, which is where SavePlayList writes; a file
        /// of the same name in a later directory survives, and GetPlayList would then still find
        /// it. Any error is only logged at debug level.
        /// </summary>
        public static void DeletePlayList(string name)
        {
            try
            {
                var fileNames = GetPlayListFileNames(name).ToArray();
                if (ArrayUtils.IsNullOrEmpty(fileNames) || !File.Exists(fileNames[0]))
                    return;

                File.Delete(fileNames[0]);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        public static ConnectionPlayList EditPlayList(ConnectionPlayList playList)
        {
            return UIService.ShowEditPlayList(playList);
        }

        /// <summary>
        /// Does nothing for a null list or when no data source is loaded, and stops if the user
        /// declines the large-list prompt in CanOpenPlaylist.
        /// </summary>
        public static void ExecutePlayList(ConnectionPlayList playList,
            OpenConnectionMode openConnectionMode, bool checkDataSource = true)
        {
            if (playList == null || ConnectionManager.DataSource == null)
                return;

            if (!CanOpenPlaylist(playList))
                return;

            Connection connection;
            try
            {
                connection =
                    openConnectionMode ==
                    OpenConnectionMode.ExecuteAgainstAllOpenedMultiSessionConnections
                        ? ExecuteAgainstOpened(playList)
                        : Execute(playList, openConnectionMode, checkDataSource);
            }
            finally
            {
                // The launch label set by Execute for each entry is cleared here even if opening
                // throws.
                UIService.SetPlaylistLaunchSessionName(string.Empty);
            }

            UIService.RefreshView();

            // After the run, the last connection launched is selected in the main form, but only
            // when it belongs to more than one group.
            if (connection != null && connection.Groups.Length > 1)
                UIService.FrmMain.SelectConnection(connection);
        }

        /// <summary>
        /// A missing or unreadable file makes GetPlayList return null, which the other overload
        /// treats as nothing to run.
        /// </summary>
        public static void ExecutePlayList(string name,
            OpenConnectionMode openConnectionMode, bool checkDataSource = true)
        {
            ExecutePlayList(GetPlayList(name), openConnectionMode, checkDataSource);
        }

        /// <summary>
        /// Runs scriptConnection as a macro against each permitted entry from the current data
        /// source, or from any data source when checkDataSource is false. Entries that are already
        /// open get the script after scriptDelay; closed ones are opened first and then scripted
        /// after the same delay. An entry the user may not execute is skipped unless temporary
        /// access for macros and scripts is granted.
        /// </summary>
        public static void ExecuteScriptAgainstPlayList(ConnectionPlayList playList, bool embedded,
            bool checkDataSource, Connection scriptConnection, int scriptDelay)
        {
            if (playList == null) return;

            Connection lastConnection = null;
            foreach (var connectionPlayListItem in playList.List)
                if (connectionPlayListItem.DataSourceID == ConnectionManager.DataSource.ID ||
                    !checkDataSource)
                {
                    var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(
                        connectionPlayListItem.ConnectionID);
                    if (connection != null)
                        if (EngineCurrencyManager.EngineOrDefault(connection).Role
                                .CanExecute(connection) ||
                            TemporaryAccessManager.ValidateTemporaryAccess(connection,
                                SecurityRoleRight.ExecuteMacrosAndScripts) ==
                            TemporaryAccessResult.Granted)
                        {
                            if (!string.IsNullOrEmpty(connectionPlayListItem.GroupMain))
                                connection.ResetGroupMain(connectionPlayListItem.GroupMain);

                            if (OpenedConnectionManager.IsOpened(connection))
                            {
                                // Open connections get only scriptDelay; the play list's WaitTime
                                // applies only after connections this method opens.
                                UIService.Sleep(scriptDelay);
                                ActionService.ExecuteMacroScriptTool(connection, scriptConnection,
                                    ExecuteMacroScriptMode.SpecificAction, false,
                                    false);
                            }
                            else
                            {
                                var openConnectionMode = connectionPlayListItem.OpenConnectionMode;
                                // embedded overrides the mode saved on the entry for every
                                // connection opened here.
                                if (embedded) openConnectionMode = OpenConnectionMode.Embedded;

                                var conParameters =
                                    new OpenConnectionParameter(openConnectionMode);
                                conParameters.FocusApplication = false;

                                // A session script tool entry is run as the macro itself instead
                                // of being opened, and scriptConnection is not run for it.
                                if (ConnectionDefinitionManager.IsSessionScriptToolType(connection))
                                    ActionService.ExecuteMacroScriptTool(null, connection,
                                        ExecuteMacroScriptMode.SpecificAction, false, false);
                                else
                                {
                                    ConnectionManager.OpenConnection(connection, conParameters);

                                    UIService.Sleep(scriptDelay);
                                    ActionService.ExecuteMacroScriptTool(connection, scriptConnection,
                                        ExecuteMacroScriptMode.SpecificAction, false, false);
                                }

                                lastConnection = connection;
                                if (connection.Groups.Length > 1) UIService.RefreshView();

                                UIService.Sleep(playList.WaitTime);
                            }
                        }
                }

            UIService.RefreshView();

            if (lastConnection != null && lastConnection.Groups.Length > 1)
                UIService.FrmMain.SelectConnection(lastConnection);
        }

        /// <summary>
        /// Tries each directory in order and deserializes the first file that exists. An exception
        /// while reading ends the search and returns null, so a later directory's copy is not
        /// tried.
        /// </summary>
        public static ConnectionPlayList GetPlayList(string name)
        {
            try
            {
                var fileNames = GetPlayListFileNames(name);
                foreach (var fileName in fileNames)
                    if (File.Exists(fileName))
                        return SerializationManager.LoadObjectFromFile<ConnectionPlayList>(
                            fileName, false);

                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// Reads only the first directory that exists and takes the name of every file in it,
        /// whatever its extension, minus the LastOpened list; no existing directory gives an empty
        /// array.
        /// </summary>
        public static string[] GetPlayListNames()
        {
            foreach (var directoryPath in FileManager.CurrentPlayListDirectories)
                if (Directory.Exists(directoryPath))
                {
                    var filePaths = Directory.GetFiles(directoryPath);
                    var names = new List<string>();
                    foreach (var filePath in filePaths)
                    {
                        var name = Path.GetFileNameWithoutExtension(filePath);
                        if (!IsExcluded(name))
                            names.Add(name);
                    }

                    return names.ToArray();
                }

            return new string[0];
        }

        /// <summary>
        /// Unlike GetPlayListNames, this does not exclude the LastOpened list.
        /// </summary>
        public static ConnectionPlayList[] GetPlayLists()
        {
            // Only the first directory that exists is read, as in GetPlayListNames.
            foreach (var directoryPath in FileManager.CurrentPlayListDirectories.Where(Directory.Exists))
            {
                var fileNames = Directory.GetFiles(directoryPath);
                var list = new List<ConnectionPlayList>();
                foreach (var fileName in fileNames)
                {
                    ConnectionPlayList playList = null;
                    try
                    {
                        // A file that fails to deserialize is logged and skipped, so one bad file
                        // does not hide the others.
                        playList = SerializationManager.LoadObjectFromFile<ConnectionPlayList>(
                            fileName, false);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }

                    if (playList != null)
                        list.Add(playList);
                }

                return list.ToArray();
            }

            return new ConnectionPlayList[0];
        }

        public static void OpenPlayListOnStartup()
        {
            // The sentinel turns the startup play list off entirely.
            if (OptionManager.Options.DefaultPlayList == NoDefaultPlayListID)
                return;

            ConnectionPlayList playList = null;
            if (!string.IsNullOrEmpty(OptionManager.Options.DefaultPlayList))
                playList = GetPlayList(OptionManager.Options.DefaultPlayList);

            // When the default is blank, missing or unreadable, the setting is reset to empty
            // (persisted only if it changed) and the LastOpened list is used instead.
            if (playList == null)
            {
                SetPlayListToDefault(string.Empty);
                playList = GetPlayList(LastOpenedTabPlayListName);
            }

            if (playList == null)
                return;

            // Only entries from the current data source that still resolve are kept, each moved to
            // its saved main group.
            var connections = new List<Connection>();
            foreach (var connectionPlayListItem in playList.List)
                if (connectionPlayListItem.DataSourceID == ConnectionManager.DataSource.ID)
                {
                    var connection =
                        EngineCurrencyManager.DataSourceEngine.FindConnection(connectionPlayListItem
                            .ConnectionID);
                    if (connection != null)
                    {
                        if (!string.IsNullOrEmpty(connectionPlayListItem.GroupMain))
                            connection.ResetGroupMain(connectionPlayListItem.GroupMain);

                        connections.Add(connection);
                    }
                }

            // Nothing to open, so neither the refresh nor the prompt happens.
            if (connections.Count == 0)
                return;

            PrivateConnectionManager.Refresh();

            if (!OptionManager.Options.PlayListConfirmationAtStartup)
            {
                // The list is rebuilt from the resolved connections; only for the LastOpened list
                // are the saved open modes copied back, so reopened tabs keep the mode they were
                // saved with.
                var connectionPlayList = new ConnectionPlayList(string.Empty, connections.ToArray());
                if (playList.Name == LastOpenedTabPlayListName)
                    ApplyOpenConnectionMode(playList, connectionPlayList);

                ExecutePlayList(connectionPlayList, OpenConnectionMode.Default);
            }
            else
            {
                // The user picks from the resolved connections; a null result opens nothing.
                var connectionPlayList = UIService.ShowLastOpenPlayList(connections.ToArray());
                if (connectionPlayList != null)
                    ExecutePlayList(connectionPlayList, OpenConnectionMode.Default);
            }
        }

        /// <summary>
        /// Returns false for an empty name, a missing old list, a declined overwrite or a failure,
        /// and true for identical names without touching any file.
        /// </summary>
        public static bool RenamePlayList(string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
                return false;

            if (oldName == newName) return true;

            try
            {
                var playList = GetPlayList(oldName);
                if (playList == null) return false;

                playList.Name = newName;
                // overwrite is false, so an existing file with the new name triggers a prompt; the
                // old file is deleted only after the new one is saved, and not when the save went
                // to the same file, as a change of letter case does on a case-insensitive volume.
                if (SavePlayList(playList, false))
                {
                    if (GetPlayList(oldName)?.Name != newName)
                        DeletePlayList(oldName);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                UIService.ShowErrorMessage(string.Format(
                    Properties.MsgResources.UnableToRenameXList, oldName));
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Snapshots every embedded session with its open mode, group and tab index into the
        /// LastOpened list. With no embedded sessions the file is deleted; entries without a
        /// Connection are dropped, so an empty list can still be saved when all of them lack one.
        /// </summary>
        public static void SaveOpenedConnections()
        {
            var embeddedConnections = EmbeddedViewService.EmbeddedConnectionsConnected;
            if (embeddedConnections.Length == 0)
            {
                DeletePlayList(LastOpenedTabPlayListName);
                return;
            }

            var list = new List<ConnectionPlayListItem>();
            foreach (var connected in embeddedConnections)
                if (connected.Connection != null)
                    list.Add(new ConnectionPlayListItem(connected.Connection.DataSourceID,
                        connected.Connection.ID, connected.OpenConnectionMode,
                        connected.Connection.GroupMain, connected.TabPageIndex));

            SavePlayList(new ConnectionPlayList(LastOpenedTabPlayListName, list.ToArray()));
        }

        /// <summary>
        /// Returns false for a null or unnamed list. With overwrite false, an existing file is
        /// replaced only after the user confirms.
        /// </summary>
        public static bool SavePlayList(ConnectionPlayList playList, bool overwrite = true)
        {
            if (playList == null || string.IsNullOrEmpty(playList.Name))
                return false;

            try
            {
                // First() throws when there are no play list directories; the catch below then
                // shows the save error and returns false.
                var filename = GetPlayListFileNames(playList.Name).First();
                if (!overwrite && File.Exists(filename) &&
                    !UIService.ShowConfirmationMessage(
                        Properties.MsgResources.ThisPlayListNameAlreadyExistsOverwriteIt))
                    return false;

                SerializationManager.SaveObjectToFile(filename, playList);
                return true;
            }
            catch (Exception ex)
            {
                UIService.ShowErrorMessage(
                    string.Format(Properties.MsgResources.UnableToSaveXList, playList.Name));
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Selects the listed connections in the main form without opening them. Each entry is
        /// looked up by ID and main group, then by ID alone, first in the private vault when
        /// isPrivate is set and otherwise in the data source; entries that resolve nowhere are
        /// dropped.
        /// </summary>
        public static void SelectPlayList(ConnectionPlayList playList, bool isPrivate)
        {
            if (playList == null) return;

            var connections = new List<Connection>();

            foreach (var item in playList.List)
            {
                Connection connection = null;
                if (isPrivate)
                    connection =
                        EngineCurrencyManager.PrivateVaultEngine.FindConnection(item.ConnectionID,
                            item.GroupMain) ??
                        EngineCurrencyManager.PrivateVaultEngine.FindConnection(item.ConnectionID);

                if (connection == null)
                    connection =
                        EngineCurrencyManager.DataSourceEngine.FindConnection(item.ConnectionID,
                            item.GroupMain) ??
                        EngineCurrencyManager.DataSourceEngine.FindConnection(item.ConnectionID);

                if (connection != null)
                    connections.Add(connection);
            }

            // With no main form, the lookups are done but nothing is selected.
            if (UIService.FrmMain != null)
                UIService.FrmMain.SelectConnections(connections.ToArray(), false);
        }

        /// <summary>
        /// Options are written to disk only when the value actually changes.
        /// </summary>
        public static void SetPlayListToDefault(string playListName)
        {
            if (OptionManager.Options.DefaultPlayList != playListName)
            {
                OptionManager.Options.DefaultPlayList = playListName;
                OptionManager.SaveOptions(false);
            }
        }

        /// <summary>
        /// Copies each saved entry's open mode onto the matching entry of the rebuilt list,
        /// matching on ConnectionID; rebuilt entries with no match keep their own mode.
        /// </summary>
        private static void ApplyOpenConnectionMode(
            ConnectionPlayList savedConnectionPlayList, ConnectionPlayList newConnectionPlayList)
        {
            foreach (var connectionPlayListItem in newConnectionPlayList.List)
            {
                // The same connection saved twice, from two tabs, takes the first one's mode.
                var savedConnectionPlayListItem =
                    savedConnectionPlayList.List.FirstOrDefault(item =>
                        item.ConnectionID == connectionPlayListItem.ConnectionID);
                if (savedConnectionPlayListItem != null)
                    connectionPlayListItem.OpenConnectionMode = savedConnectionPlayListItem.OpenConnectionMode;
            }
        }

        /// <summary>
        /// A list of 11 or more entries asks the user unless the warning is disabled; 10 entries
        /// never prompts, and only an explicit No cancels.
        /// </summary>
        private static bool CanOpenPlaylist(ConnectionPlayList playList)
        {
            if (!OptionManager.Options.PlayListDisableCountWarningOnOpen &&
                playList.List.Length > 10
                && UIService.ShowYesNoQuestionMessage(
                    string.Format(Properties.MsgResources
                        .PlaylistXContainsMoreThanTenEntriesDoYouWishToContinue, playList.Name)) ==
                System.Windows.Forms.DialogResult.No)
                return false;

            return true;
        }

        /// <summary>
        /// Opens each entry in order and returns the last connection launched, or null if none was.
        /// Entries are skipped when they come from another data source (unless checkDataSource is
        /// false), do not resolve, are a play list already running in this chain, are a
        /// desktop-selection connection, are already open, or are not permitted without granted
        /// temporary access.
        /// </summary>
        private static Connection Execute(ConnectionPlayList playList,
            OpenConnectionMode openConnectionMode, bool checkDataSource)
        {
            // To avoid loop if a play list is open inside a play list.
            var isFirstLoop = openedPlayLists.Count < 1;
            // Nested calls add their list too, and it stays here until the outermost call clears
            // the whole chain.
            openedPlayLists.Add(playList);

            Connection lastConnection = null;
            foreach (var connectionPlayListItem in playList.List)
            {
                if (connectionPlayListItem.DataSourceID != ConnectionManager.DataSource.ID &&
                    checkDataSource)
                    continue;

                var connection = GetPlayListConnection(connectionPlayListItem);
                if (connection == null) continue;

                if (connection.ConnectionType == ConnectionType.PlayList &&
                    openedPlayLists.Contains(connection.PlayList.ConnectionPlayList))
                    continue;

                if (connection.ConnectionType == ConnectionType.DaldevelSendDesktopSelection ||
                    OpenedConnectionManager.IsOpened(connection))
                    continue;

                if (!EngineCurrencyManager.EngineOrDefault(connection).Role.CanExecute(connection) &&
                    TemporaryAccessManager.ValidateTemporaryAccess(connection,
                        SecurityRoleRight.ExecuteMacrosAndScripts) != TemporaryAccessResult.Granted)
                    continue;

                // Example: with Default passed, an entry saved as Embedded opens embedded; with
                // any other mode passed, every entry uses that mode.
                var workMode = openConnectionMode;
                if (workMode == OpenConnectionMode.Default)
                    workMode = connectionPlayListItem.OpenConnectionMode;

                var conParameters = new OpenConnectionParameter(workMode);
                conParameters.FocusApplication = false;

                // ExecutePlayList clears this label in its finally block.
                UIService.SetPlaylistLaunchSessionName(Properties.UIResources.lblLaunching + ": " + connection.Name);

                // Session script tools are run as macros instead of being opened, against all
                // connected multi-session connections when that mode is in effect.
                if (ConnectionDefinitionManager.IsSessionScriptToolType(connection))
                {
                    var actionExecutionMode = workMode ==
                                              OpenConnectionMode
                                                  .ExecuteAgainstAllOpenedMultiSessionConnections
                        ? ExecuteMacroScriptMode.AllConnectActiveMultiSessionConnections
                        : ExecuteMacroScriptMode.SpecificAction;

                    ActionService.ExecuteMacroScriptTool(null, connection,
                        actionExecutionMode);
                }
                else
                {
                    ConnectionManager.OpenConnection(connection, conParameters);
                }

                lastConnection = connection;
                if (connection.Groups.Length > 1) UIService.RefreshView();

                // The pause follows every launched entry, the last one included.
                UIService.Sleep(playList.WaitTime);
            }

            // Only the outermost call clears the shared list, so nested play-list connections
            // still see their parents.
            if (isFirstLoop)
                openedPlayLists.Clear();

            return lastConnection;
        }

        /// <summary>
        /// Replays the play list through every connected multi-SSH session. None gives null, and
        /// more than one asks for confirmation with the count. Data source, permission and
        /// already-open checks and WaitTime are not applied on this path. Returns the data source's
        /// connection for the last session, which ExecutePlayList may then select.
        /// </summary>
        private static Connection ExecuteAgainstOpened(ConnectionPlayList playList)
        {
            var openedConnections = OpenedConnectionManager.OpenedConnections
                .Where(c => c.ConnectionType == ConnectionType.MultiSsh &&
                            c.OpenedMode == OpenedMode.Connected).ToArray();

            if (openedConnections.Length == 0)
                return null;

            if (openedConnections.Length > 1 && !UIService.ShowConfirmationMessage(
                    string.Format(
                        Properties.MsgResources.ConfirmOpenMultiSessionsWithExecuteAgainst,
                        openedConnections.Length)))
                return null;

            var connections = new List<Connection>();
            foreach (var connectionPlayListItem in playList.List)
            {
                var connection = GetPlayListConnection(connectionPlayListItem);
                if (connection != null)
                    connections.Add(connection);
            }

            var parameter = new OpenConnectionParameter() { WarnOnMultipleOpen = false };

            foreach (var openedConnection in openedConnections)
            {
                // A fresh set of clones is made for each session, so the jump host applied for one
                // session is not carried into the next.
                var clonedConnections = connections.Select(c => c.Clone()).ToArray();

                // It should only happens for SSH
                if (openedConnection.ConnectionType == ConnectionType.MultiSsh &&
                    openedConnection.OpenedMode == OpenedMode.Connected)
                {
                    clonedConnections =
                        JumpManager.ApplyJumpHost(openedConnection,
                            clonedConnections);
                    ConnectionManager.OpenConnections(clonedConnections, parameter, true);
                }
            }

            return EngineCurrencyManager.DataSourceEngine.FindConnection(
                openedConnections.Last().ConnectionID);
        }


        /// <summary>
        /// Resolves the entry in the data source and returns its clone; the saved main group is set
        /// on the clone rather than on the connection FindConnection returned.
        /// </summary>
        private static Connection GetPlayListConnection(ConnectionPlayListItem playListItem)
        {
            var connection =
                EngineCurrencyManager.DataSourceEngine.FindConnection(playListItem.ConnectionID);
            if (connection == null)
                return null;

            connection = connection.Clone();
            if (!string.IsNullOrEmpty(playListItem.GroupMain))
                connection.ResetGroupMain(playListItem.GroupMain);
            return connection;
        }

        /// <summary>
        /// Yields one candidate path per play list directory, in directory order, by adding ".xml"
        /// to the name; the sequence is lazy, so the directory list is read when it is enumerated.
        /// </summary>
        private static IEnumerable<string> GetPlayListFileNames(string name)
        {
            foreach (var path in FileManager.CurrentPlayListDirectories)
                yield return FileUtils.Combine(path, name + ".xml");
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so only a file named exactly LastOpened is
        /// hidden.
        /// </summary>
        private static bool IsExcluded(string name)
        {
            return name == LastOpenedTabPlayListName;
        }
    }
}
