/*
 * Wraps a ConnectionType in a descriptor whose value is fixed at construction and read through
 * IConnectionTypeDescriptor.
 */
namespace Daldevel.RemoteDesktopManager.Business;

public interface IConnectionTypeDescriptor
{
    ConnectionType ConnectionType { get; }
}

public class ConnectionTypeDescriptor : IConnectionTypeDescriptor
{
    public ConnectionTypeDescriptor(ConnectionType connectionType)
    {
        ConnectionType = connectionType;
    }

    public ConnectionType ConnectionType { get; }
}
