/*
 * Pairs one kind of entry data with a name; DataEntryConnection.HasType matches these by kind
 * only, so the name never affects that test.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataEntries;

public class DataEntryConnectionTypeInfo
{
    public DataEntryConnectionTypeInfo()
    {
    }

    public DataEntryConnectionTypeInfo(DataEntryConnectionType dataEntryConnectionType, string name)
    {
        DataEntryConnectionType = dataEntryConnectionType;
        Name = name;
    }

    public DataEntryConnectionType DataEntryConnectionType { get; set; }

    public string Name { get; set; }
}
