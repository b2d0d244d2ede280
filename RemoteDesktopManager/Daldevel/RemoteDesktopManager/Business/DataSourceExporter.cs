/*
 * Holds a list of data source definitions in a form XmlSerializer can write and read back. The
 * list itself is ignored by the serializer, and the DataSources array property exposes it instead.
 * That property names each concrete data source type so derived instances round-trip, and
 * UnknownProperties keeps elements no member claims.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business;

[Serializable]
public class DataSourceExporter
{
    /// <summary>
    /// Created once and never replaced; the DataSources setter refills it in place.
    /// </summary>
    private readonly SortableBindingList<BaseConnectionDataSource> dataSourceList = [];

    [XmlIgnore]
    public SortableBindingList<BaseConnectionDataSource> DataSourceList => dataSourceList;

    [XmlArrayItem(typeof(SQLiteConnectionDataSource))]
    [XmlArrayItem(typeof(SQLServerConnectionDataSource))]
    [XmlArrayItem(typeof(RDMSConnectionDataSource))]
    [XmlArrayItem(typeof(MySQLConnectionDataSource))]
    [XmlArrayItem(typeof(MariaDBConnectionDataSource))]
    [XmlArrayItem(typeof(RDMOConnectionDataSource))]
    [XmlArrayItem(typeof(HubConnectionDataSource))]
    [XmlArrayItem(typeof(HubPersonalConnectionDataSource))]
    [XmlArrayItem(typeof(WebConnectionDataSource))]
    [XmlArrayItem(typeof(XmlConnectionDataSource))]
    [XmlArrayItem(typeof(DropBoxConnectionDataSource))]
    [XmlArrayItem(typeof(GoogleDriveConnectionDataSource))]
    [XmlArrayItem(typeof(DaldevelOnlineDriveConnectionDataSource))]
    [XmlArrayItem(typeof(SFTPConnectionDataSource))]
    [XmlArrayItem(typeof(FtpConnectionDataSource))]
    [XmlArrayItem(typeof(WebDavConnectionDataSource))]
    [XmlArrayItem(typeof(S3ConnectionDataSource))]
    public BaseConnectionDataSource[] DataSources
    {
        // Returns a fresh array copy, so edits to the returned array do not reach the list.
        get => new List<BaseConnectionDataSource>(DataSourceList).ToArray();
        set
        {
            // Clearing before adding makes the deserialized items replace, rather than extend, the
            // current list.
            DataSourceList.Clear();
            foreach (BaseConnectionDataSource dataSourceInstance in value)
            {
                DataSourceList.Add(dataSourceInstance);
            }
        } 
    }

    [XmlAnyElement]
    public XmlElement[] UnknownProperties { get; set; }
}
