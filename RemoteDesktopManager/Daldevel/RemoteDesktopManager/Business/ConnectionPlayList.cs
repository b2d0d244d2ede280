using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business;

public enum OpenConnectionMode
{
    Default,
    Embedded,
    External,
    ExecuteAgainstAllOpenedMultiSessionConnections
}

public class OpenConnectionParameter
{
    public OpenConnectionParameter()
    {
    }

    public OpenConnectionParameter(OpenConnectionMode openConnectionMode)
    {
        OpenConnectionMode = openConnectionMode;
    }

    public OpenConnectionMode OpenConnectionMode { get; set; }

    public bool FocusApplication { get; set; } = true;

    public bool WarnOnMultipleOpen { get; set; } = true;
}

/// <summary>
/// An entry of a play list: which entry, from which data source, opened how.
/// </summary>
public class ConnectionPlayListItem
{
    public ConnectionPlayListItem()
    {
    }

    public ConnectionPlayListItem(Guid dataSourceID, Guid connectionID, OpenConnectionMode openConnectionMode, string groupMain, int tabPageIndex)
    {
        DataSourceID = dataSourceID;
        ConnectionID = connectionID;
        OpenConnectionMode = openConnectionMode;
        GroupMain = groupMain;
        TabPageIndex = tabPageIndex;
    }

    public Guid DataSourceID { get; set; }

    public Guid ConnectionID { get; set; }

    public OpenConnectionMode OpenConnectionMode { get; set; }

    public string GroupMain { get; set; }

    public int TabPageIndex { get; set; }
}

/// <summary>
/// A named list of entries that open together. Lists are the same list when their names are; an
/// unnamed list is the same only as a list of the same entries.
/// </summary>
public class ConnectionPlayList
{
    public ConnectionPlayList()
    {
    }

    public ConnectionPlayList(string name, ConnectionPlayListItem[] list)
    {
        Name = name;
        List = list;
    }

    public ConnectionPlayList(string name, Connection[] connections)
        : this(name, connections.Select(c => new ConnectionPlayListItem(c.DataSourceID, c.ID, OpenConnectionMode.Default, c.GroupMain, 0)).ToArray())
    {
    }

    public string Name { get; set; }

    public string Description { get; set; }

    public ConnectionPlayListItem[] List { get; set; } = [];

    /// <summary>
    /// Milliseconds to wait after each entry opens.
    /// </summary>
    public int WaitTime { get; set; }

    public ExecuteMacroScriptMode MacroExecutionMode { get; set; }

    public string ImageName { get; set; }

    [XmlIgnore]
    public Drawing.Image Image { get; set; }

    public string ImageMD5 { get; set; }

    public override bool Equals(object obj) => obj is ConnectionPlayList other && (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(other.Name)
        ? other.List.Select(i => i.ConnectionID).SequenceEqual(List.Select(i => i.ConnectionID))
        : other.Name == Name);

    public override int GetHashCode() => string.IsNullOrEmpty(Name) ? 0 : Name.GetHashCode();
}

/// <summary>
/// The settings of a play list entry.
/// </summary>
public class PlayListConnection
{
    public ConnectionPlayList ConnectionPlayList { get; set; }
}
