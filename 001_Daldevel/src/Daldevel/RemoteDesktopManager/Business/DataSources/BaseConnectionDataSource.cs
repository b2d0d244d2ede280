using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources;

/// <summary>
/// The user of a data source and that user's rights, stored with the data source.
/// </summary>
public class DataSourceContext
{
    public string UserName { get; set; }

    public bool IsAdministrator { get; set; }

    public bool AllowEdit { get; set; }
}

/// <summary>
/// A place where entries are kept. Types that cannot be reached here refuse to load or save.
/// </summary>
public class BaseConnectionDataSource
{
    public Guid ID { get; set; } = Guid.NewGuid();

    public string Name { get; set; }

    public DataSourceContext Context { get; set; } = new DataSourceContext();

    public DataSourceSettings Settings { get; set; } = new DataSourceSettings();

    [XmlIgnore]
    public bool IsLogged { get; set; }

    public void Logoff(bool force, bool silent)
    {
        IsLogged = false;
    }

    public virtual List<Connection> LoadConnections()
    {
        throw new NotSupportedException(GetType().Name + " is not available here.");
    }

    public virtual void SaveConnection(Connection connection)
    {
        throw new NotSupportedException(GetType().Name + " is not available here.");
    }
}
