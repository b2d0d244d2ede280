namespace Daldevel.RemoteDesktopManager.Business;

public enum ImportMode
{
    Quick,
    Wizard
}

public enum ClipboardCopyMethod
{
    Default,
    Secure,
    Legacy
}

/// <summary>
/// Entries as they are exported, with the data source they came from.
/// </summary>
public class RDMExport
{
    public int Version { get; set; }

    public Connection[] Connections { get; set; } = [];

    public string DatabaseID { get; set; }
}

public class ImportResult
{
    public Connection[] Connections { get; set; } = [];

    public Connection[] Added { get; set; } = [];
}

/// <summary>
/// The choices made when entries are copied.
/// </summary>
public class ConnectionCopyParameters
{
    public bool ChangeID { get; set; }

    public bool IncludeSubConnections { get; set; }

    public bool ResolveVariables { get; set; }

    public bool IncludePasswordHistory { get; set; }
}
