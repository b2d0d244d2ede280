using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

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
    TerminalTelnet,
    Credential,
    PlayList,
    DaldevelSendDesktopSelection,
    MultiSsh,
    MultiExec,
    Ssh,
    SshShell,
    Sftp,
    VNC,
    Sql,
    Document,
    Snippet,
    PortForwarding,
    Chain,
    Phantom
}

/// <summary>
/// An entry of a data source; it is stored through XmlSerializer.
/// </summary>
public class Connection : ISession
{
    public Guid ID { get; set; } = Guid.NewGuid();

    public string Name { get; set; }

    public ConnectionType ConnectionType { get; set; }

    public string ConnectionSubType { get; set; }

    /// <summary>
    /// The folder path of the entry, such as "Servers\Linux".
    /// </summary>
    public string Group { get; set; }

    /// <summary>
    /// The groups that the entry is in; Group lists them separated by semicolons, the main one
    /// first.
    /// </summary>
    [XmlIgnore]
    public string[] Groups => (Group ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

    [XmlIgnore]
    public string GroupMain => Groups.FirstOrDefault() ?? string.Empty;

    /// <summary>
    /// The data source that the entry was read from.
    /// </summary>
    [XmlIgnore]
    public Guid DataSourceID { get; set; }

    public string RepositoryID { get; set; }

    public string Host { get; set; }

    public int HostPort { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// The multi-session entry through which this entry's session goes.
    /// </summary>
    public Guid JumpConnectionID { get; set; }

    public PlayListConnection PlayList { get; set; } = new PlayListConnection();

    public AddOnConnection AddOn { get; set; } = new AddOnConnection();

    public List<PasswordHistoryItem> PasswordHistory { get; set; } = [];

    /// <summary>
    /// Whether the typing macro may send the password.
    /// </summary>
    public bool AllowPasswordVariable { get; set; }

    public ConnectionEvents Events { get; set; } = new ConnectionEvents();

    /// <summary>
    /// The risky-event setting of a root entry, which a data source set to Global defers to.
    /// </summary>
    public RiskyEvents RiskyEvents { get; set; }

    public ConnectionSecurity Security { get; set; } = new ConnectionSecurity();

    public List<Connection> SubConnections { get; set; } = [];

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

    /// <summary>
    /// A deep copy through XML, with new IDs when asked; it stays in the entry's data source.
    /// </summary>
    public Connection Clone(bool changeId = false, bool includeSubConnection = true)
    {
        var clone = (Connection)SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(this), typeof(Connection), false, null);
        clone.DataSourceID = DataSourceID;
        if (!includeSubConnection)
        {
            clone.SubConnections.Clear();
        }
        if (changeId)
        {
            clone.ID = Guid.NewGuid();
            clone.SubConnections.ForEach(sub => sub.ID = Guid.NewGuid());
        }
        return clone;
    }

    public string GetNameFormatted() => Name;

    /// <summary>
    /// The name with the main group's path before it.
    /// </summary>
    public string GetNameFull() => string.IsNullOrEmpty(GroupMain) ? Name : GroupMain + "\\" + Name;

    public void ResetGroupMain(string group)
    {
        Group = string.Join(";", new[] { group }.Concat(Groups.Where(g => g != group)));
    }

    public void ClearPasswordHistory()
    {
        PasswordHistory.Clear();
    }
}

public class PasswordHistoryItem
{
    public string Password { get; set; }

    public DateTime ModifiedDate { get; set; }
}

public enum SecurityRoleOverride
{
    Null,
    Default,
    Everyone,
    Never
}

public enum AllowOffline
{
    Null,
    Default,
    Disabled,
    ReadOnly,
    ReadWrite
}

public class ConnectionPermission
{
    public string Right { get; set; }

    public string Roles { get; set; }
}

/// <summary>
/// Who may see and use an entry, where the data source lets entries override it.
/// </summary>
public class ConnectionSecurity
{
    public SecurityRoleOverride RoleOverride { get; set; }

    public SecurityRoleOverride ViewOverride { get; set; }

    public AllowOffline AllowOffline { get; set; }

    public ConnectionPermission[] Permissions { get; set; } = [];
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
