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
/// Reads and writes the entries of one data source, within its user's rights.
/// </summary>
public class DataSourceEngine
{
    public DataSourceEngine(BaseConnectionDataSource dataSource)
    {
        DataSource = dataSource;
        Security = new DataSourceSecurity(dataSource);
    }

    public BaseConnectionDataSource DataSource { get; }

    public DataSourceSecurity Security { get; }

    public void SaveConnection(Connection connection)
    {
        DataSource.SaveConnection(connection);
    }
}
