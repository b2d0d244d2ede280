using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business;

/// <summary>
/// The rights of the data source's user on its entries.
/// </summary>
public class DataSourceSecurity
{
    readonly BaseConnectionDataSource dataSource;

    public DataSourceSecurity(BaseConnectionDataSource dataSource)
    {
        this.dataSource = dataSource;
    }

    public Task<bool> CanEdit(Connection connection)
    {
        return Task.FromResult(dataSource.Context.IsAdministrator || dataSource.Context.AllowEdit);
    }
}

/// <summary>
/// What the data source's role lets its user do.
/// </summary>
public class DataSourceRole
{
    readonly BaseConnectionDataSource dataSource;

    public DataSourceRole(BaseConnectionDataSource dataSource)
    {
        this.dataSource = dataSource;
    }

    public bool CanExecute(Connection connection)
    {
        return dataSource.Context.IsAdministrator || dataSource.Context.AllowExecute;
    }
}

/// <summary>
/// Reads and writes the entries of one data source, within its user's rights.
/// </summary>
public class ConnectionEngine
{
    public ConnectionEngine(BaseConnectionDataSource dataSource)
    {
        DataSource = dataSource;
        Security = new DataSourceSecurity(dataSource);
        Role = new DataSourceRole(dataSource);
    }

    public BaseConnectionDataSource DataSource { get; }

    public DataSourceSecurity Security { get; }

    public DataSourceRole Role { get; }

    public DataSourceSettings DataSourceSettings => DataSource.Settings;

    public Connection RootConnection => DataSource.RootConnection;

    public bool HasRootConnection => DataSource.RootConnection != null;

    public Connection FindConnection(Guid id)
    {
        return DataSource.LoadConnections().FirstOrDefault(c => c.ID == id);
    }

    /// <summary>
    /// The entry with the ID, in the group; null when it is not in that group.
    /// </summary>
    public Connection FindConnection(Guid id, string group)
    {
        var connection = FindConnection(id);
        return connection != null && connection.Groups.Contains(group) ? connection : null;
    }

    public Connection FindConnection(string id)
    {
        return Guid.TryParse(id, out var guid) ? FindConnection(guid) : null;
    }

    public void SaveConnection(Connection connection)
    {
        DataSource.SaveConnection(connection);
    }
}
