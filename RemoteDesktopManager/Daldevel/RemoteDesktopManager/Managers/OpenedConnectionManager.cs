/*
 * Tracks open sessions in a locked in-memory list of OpenedConnection records, each pairing an
 * entry with its open mode and a tab index. Open runs the entry's init events, the risky-event
 * security check, the late prompt and the before-connect events in that order, and any refusal
 * returns false before the entry is listed. After-connect events then run with the entry's own
 * engine. Close runs before-disconnect events, drops every record with the entry's ID, then runs
 * after-disconnect events.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum OpenedMode
    {
        Connecting,
        Connected
    }

    public class OpenedConnection
    {
        public OpenedConnection(Connection connection, OpenConnectionMode openConnectionMode, int tabPageIndex)
        {
            Connection = connection;
            OpenConnectionMode = openConnectionMode;
            TabPageIndex = tabPageIndex;
        }

        public Connection Connection { get; }

        public Guid ConnectionID => Connection.ID;

        public ConnectionType ConnectionType => Connection.ConnectionType;

        public OpenConnectionMode OpenConnectionMode { get; }

        /// <summary>
        /// A new record counts as connected unless a caller sets it otherwise.
        /// </summary>
        public OpenedMode OpenedMode { get; set; } = OpenedMode.Connected;

        public int TabPageIndex { get; }
    }

    /// <summary>
    /// The sessions that are open. Opening runs the entry's events; no protocol starts here.
    /// </summary>
    public static class OpenedConnectionManager
    {
        private static readonly List<OpenedConnection> opened = [];

        public static OpenedConnection[] OpenedConnections
        {
            get
            {
                lock (opened)
                {
                    // Returns a copy, so callers can enumerate it while other threads open or
                    // close sessions.
                    return opened.ToArray();
                }
            }
        }

        public static bool IsOpened(Connection connection)
        {
            // Matches by ID, so a different Connection instance for the same entry counts as
            // opened.
            return OpenedConnections.Any(o => o.ConnectionID == connection.ID);
        }

        /// <summary>
        /// Unless the before-connect prompt, the risky-event policy or the before-connect events
        /// stop it, the entry is listed as opened with its mode, and its after-connect events run.
        /// </summary>
        public static bool Open(Connection connection, OpenConnectionParameter parameter)
        {
            if (!EventManager.ExecuteOnConnectionInit(connection))
            {
                return false;
            }

            try
            {
                // The user cancelling the security warning throws UserCancelConnectionException,
                // which becomes a refused open; other exceptions pass through.
                if (EventManager.ContainsRiskyEvent(connection))
                {
                    EventManager.CheckEventSecurityWarning(connection);
                }
            }
            catch (UserCancelConnectionException)
            {
                return false;
            }

            if (connection.Events.BeforeConnectionPromptMessageLate && !EventManager.PromptBeforeConnectionMessage(connection))
            {
                return false;
            }

            if (!EventManager.ExecuteOnBeforeConnect(connection, null))
            {
                return false;
            }

            lock (opened)
            {
                // The tab index is the list's length when adding, e.g. 2 when two sessions are
                // already open; it isn't renumbered when earlier sessions close.
                opened.Add(new OpenedConnection(connection, parameter.OpenConnectionMode, opened.Count));
            }
            EventManager.ExecuteOnAfterConnect(connection, EngineCurrencyManager.EngineOrDefault(connection));
            return true;
        }

        public static void Close(Connection connection)
        {
            EventManager.ExecuteOnBeforeDisconnect(connection);
            lock (opened)
            {
                opened.RemoveAll(o => o.ConnectionID == connection.ID);
            }
            EventManager.ExecuteOnAfterDisconnect(connection);
        }
    }
}
