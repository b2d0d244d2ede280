using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Actions on entries. A macro entry's own text is its typing macro.
    /// </summary>
    public static class ActionService
    {
        /// <summary>
        /// Types the macro entry's text, with the variables of the target entry when there is one.
        /// </summary>
        public static void ExecuteMacroScriptTool(Connection connection, Connection scriptConnection, ExecuteMacroScriptMode mode, bool silent = false, bool closeAfter = false)
        {
            var events = scriptConnection.Events;
            SendKeyManager.Send(events.AfterConnectionTypingMacro, events.AfterConnectionTypingMacroDelayValue, events.AfterConnectionTypingMacroCommandDelayValue, connection ?? scriptConnection, false);
        }

        public static void ExecuteTypingMacro(Connection macro, ExecuteMacroScriptMode mode, ConnectionEngine engine)
        {
            if (macro != null)
            {
                ExecuteMacroScriptTool(null, macro, mode);
            }
        }

        public static void ViewPassword(Connection connection, ConnectionEngine engine)
        {
            UIService.ShowMessage(string.Format(Properties.UIResources.lblPasswordOfX, connection.Name, connection.Password));
        }

        /// <summary>
        /// Entries of the local data source are never checked out, so there is nothing to check in.
        /// </summary>
        public static void CheckInAutomatically(Connection connection)
        {
        }
    }
}
