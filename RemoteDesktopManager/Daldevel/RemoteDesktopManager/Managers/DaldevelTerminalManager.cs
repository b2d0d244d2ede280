using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Builds terminal settings from the settings that other terminal entries have in common with it.
    /// </summary>
    public static class DaldevelTerminalManager
    {
        public static DaldevelTerminalConnection FromITermConnection(Connection connection)
        {
            return new DaldevelTerminalConnection { Host = connection.ITerm.Host, HostPort = connection.ITerm.HostPort, Username = connection.ITerm.Username };
        }

        public static DaldevelTerminalConnection FromPuttyConnection(PuttyConnection putty)
        {
            return new DaldevelTerminalConnection { Host = putty.Host, HostPort = putty.HostPort, Username = putty.Username };
        }
    }
}
