namespace Daldevel.RemoteDesktopManager.Business;

public enum ConnectionType
{
    GenericCredentials,
    WebBrowser,
    ITerm,
    Putty,
    TerminalAuto,
    TerminalLocal,
    TerminalSSHShell,
    TerminalTelnet
}

/// <summary>
/// An entry of a data source; it is stored through XmlSerializer.
/// </summary>
public class Connection
{
    public Guid ID { get; set; } = Guid.NewGuid();

    public string Name { get; set; }

    public ConnectionType ConnectionType { get; set; }

    public string ConnectionSubType { get; set; }

    public string Host { get; set; }

    public string WebBrowserUrl { get; set; }

    public WebBrowserApplication WebBrowserApplication { get; set; }

    public string CredentialConnectionID { get; set; }

    public string CredentialConnectionGroup { get; set; }

    public string CredentialDynamicDescription { get; set; }

    public string CredentialDynamicValue { get; set; }

    public string CredentialPrivateVaultSearchString { get; set; }

    public WebConnection Web { get; set; } = new WebConnection();

    public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

    public DaldevelTerminalConnection Terminal { get; set; } = new DaldevelTerminalConnection();

    public ITermConnection ITerm { get; set; } = new ITermConnection();

    public PuttyConnection Putty { get; set; } = new PuttyConnection();

    public ConnectionMetaInformation MetaInformation { get; set; } = new ConnectionMetaInformation();
}

public class ConnectionMetaInformation
{
    public string MAC { get; set; }
}

/// <summary>
/// The settings that the terminal, iTerm and Putty entries have in common.
/// </summary>
public class DaldevelTerminalConnection
{
    public string Host { get; set; }

    public int HostPort { get; set; }

    public string Username { get; set; }
}

public class ITermConnection
{
    public string Host { get; set; }

    public int HostPort { get; set; }

    public string Username { get; set; }
}

public class PuttyConnection
{
    public string Host { get; set; }

    public int HostPort { get; set; }

    public string Username { get; set; }
}
