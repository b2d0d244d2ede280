/*
 * Declares one subclass per kind of storage, each adding nothing to BaseConnectionDataSource. Each
 * therefore inherits the base LoadConnections and SaveConnection, which throw
 * NotSupportedException with the subclass name, for example "S3ConnectionDataSource is not
 * available here."
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources;

/// <summary>
/// A ConnectionEngine over this type throws from SaveConnection, and from FindConnection whenever
/// that call gets as far as loading entries.
/// </summary>
public class SQLiteConnectionDataSource : BaseConnectionDataSource
{
}

public class SQLServerConnectionDataSource : BaseConnectionDataSource
{
}

public class RDMSConnectionDataSource : BaseConnectionDataSource
{
}

public class MySQLConnectionDataSource : BaseConnectionDataSource
{
}

public class MariaDBConnectionDataSource : BaseConnectionDataSource
{
}

public class RDMOConnectionDataSource : BaseConnectionDataSource
{
}

public class HubConnectionDataSource : BaseConnectionDataSource
{
}

public class HubPersonalConnectionDataSource : BaseConnectionDataSource
{
}

public class WebConnectionDataSource : BaseConnectionDataSource
{
}

public class DropBoxConnectionDataSource : BaseConnectionDataSource
{
}

public class GoogleDriveConnectionDataSource : BaseConnectionDataSource
{
}

public class DaldevelOnlineDriveConnectionDataSource : BaseConnectionDataSource
{
}

public class SFTPConnectionDataSource : BaseConnectionDataSource
{
}

public class FtpConnectionDataSource : BaseConnectionDataSource
{
}

public class WebDavConnectionDataSource : BaseConnectionDataSource
{
}

public class S3ConnectionDataSource : BaseConnectionDataSource
{
}
