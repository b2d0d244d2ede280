/*
 * Keeps entries as one XML list, rooted at Connections, in FileName. Saving reloads the whole
 * list, replaces the entry with the same ID or appends it, then rewrites the file.
 */
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources;

/// <summary>
/// A local data source that keeps its entries in one XML file.
/// </summary>
public class XmlConnectionDataSource : BaseConnectionDataSource
{
    static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<Connection>), new XmlRootAttribute("Connections"));

    public string FileName { get; set; }

    public override List<Connection> LoadConnections()
    {
        // A missing file reads as an empty list, and the first save creates it.
        if (!File.Exists(FileName))
        {
            return [];
        }

        using var stream = File.OpenRead(FileName);
        var connections = (List<Connection>)serializer.Deserialize(stream);
        // Loaded entries take this source's ID, whatever the file held.
        connections.ForEach(c => c.DataSourceID = ID);
        return connections;
    }

    public override void SaveConnection(Connection connection)
    {
        connection.DataSourceID = ID;
        var connections = LoadConnections();
        var index = connections.FindIndex(c => c.ID == connection.ID);
        if (index < 0)
        {
            connections.Add(connection);
        }
        else
        {
            connections[index] = connection;
        }

        using var stream = File.Create(FileName);
        serializer.Serialize(stream, connections);
    }
}
