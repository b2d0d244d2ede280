using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class EmbeddedViewService
    {
        /// <summary>
        /// The sessions open in the main window's tabs; the default mode opens there.
        /// </summary>
        public static OpenedConnection[] EmbeddedConnectionsConnected => OpenedConnectionManager.OpenedConnections
            .Where(o => o.OpenedMode == OpenedMode.Connected && o.OpenConnectionMode is OpenConnectionMode.Default or OpenConnectionMode.Embedded).ToArray();
    }
}
