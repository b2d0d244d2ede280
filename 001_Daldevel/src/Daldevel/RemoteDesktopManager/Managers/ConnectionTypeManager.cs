using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionTypeManager
    {
        public static IConnectionTypeDescriptor[] Descriptors => Enum.GetValues(typeof(ConnectionType)).Cast<ConnectionType>()
            .Except(CredentialTypeManager.Descriptors.Select(d => d.ConnectionType))
            .Select(type => (IConnectionTypeDescriptor)new ConnectionTypeDescriptor(type)).ToArray();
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
        public static IConnectionTypeDescriptor[] Descriptors => [new ConnectionTypeDescriptor(ConnectionType.GenericCredentials)];
    }
}
