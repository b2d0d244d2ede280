/*
 * Classifies connection types. Descriptors lists every ConnectionType except the two credential
 * types named by CredentialTypeManager, and GetDefaultPort maps a type to its standard port.
 * IsSessionScriptToolType compares a type with the list in SessionToolTypeManager, which is empty,
 * so it returns false. Every descriptor array is built anew on each read.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionTypeManager
    {
        /// <summary>
        /// Types keep their enum declaration order, and Except removes Credential and
        /// GenericCredentials.
        /// </summary>
        public static IConnectionTypeDescriptor[] Descriptors => Enum.GetValues(typeof(ConnectionType)).Cast<ConnectionType>()
            .Except(CredentialTypeManager.Descriptors.Select(d => d.ConnectionType))
            .Select(type => (IConnectionTypeDescriptor)new ConnectionTypeDescriptor(type)).ToArray();

        /// <summary>
        /// The port that the entry's protocol listens on by default; 0 where there is none.
        /// </summary>
        public static int GetDefaultPort(Connection connection)
        {
            switch (connection.ConnectionType)
            {
                case ConnectionType.ITerm:
                case ConnectionType.Putty:
                case ConnectionType.TerminalAuto:
                case ConnectionType.TerminalSSHShell:
                case ConnectionType.Ssh:
                case ConnectionType.SshShell:
                case ConnectionType.Sftp:
                case ConnectionType.MultiSsh:
                    return 22;
                case ConnectionType.VNC:
                    return 5900;
                case ConnectionType.TerminalTelnet:
                    return 23;
                case ConnectionType.WebBrowser:
                    return connection.WebBrowserUrl?.StartsWith("http:") == true ? 80 : 443;
                default:
                    // Any type without a case here, including RDP-style or VPN entries, gives 0.
                    return 0;
            }
        }
    }

    public static class ConnectionDefinitionManager
    {
        public static bool IsSessionScriptToolType(Connection connection)
        {
            // The session tool list is empty, so this always returns false.
            return SessionToolTypeManager.Descriptors.Any(d => d.ConnectionType == connection.ConnectionType);
        }
    }

    public static class SessionToolTypeManager
    {
        /// <summary>
        /// No connection type of this build is a session tool.
        /// </summary>
        public static IConnectionTypeDescriptor[] Descriptors => [];
    }

    public static class CredentialTypeManager
    {
        public static IConnectionTypeDescriptor[] Descriptors => [new ConnectionTypeDescriptor(ConnectionType.Credential), new ConnectionTypeDescriptor(ConnectionType.GenericCredentials)];
    }
}
