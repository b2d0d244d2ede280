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

    public bool AllowExecute { get; set; }

    public bool AllowViewPassword { get; set; }

    public bool AllowSendKeyPassword { get; set; }

    /// <summary>
    /// Rights granted to the user for a time on single entries.
    /// </summary>
    public List<TemporaryAccess> TemporaryAccesses { get; set; } = [];

    public CustomSecurity CustomSecurity { get; set; } = new CustomSecurity();
}

public class CustomSecurity
{
    public UserSettings UserSettings { get; set; } = new UserSettings();
}

/// <summary>
/// The user's own settings on the data source.
/// </summary>
public class UserSettings
{
    public TwoFactorInfo TwoFactorInfo { get; set; }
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

    public string DuoApiHostname { get; set; }

    public string DuoIntegrationKey { get; set; }

    public string DuoSecretKey { get; set; }

    public string DuoUsername { get; set; }

    [XmlIgnore]
    public ConnectionEngine Engine => new ConnectionEngine(this);

    /// <summary>
    /// The entry that holds settings for the whole data source, when there is one.
    /// </summary>
    public Connection RootConnection { get; set; }

    /// <summary>
    /// The data sources here keep the secrets in their entries, so none is fetched apart.
    /// </summary>
    public virtual bool MustResolveSensitiveProperties => false;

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
