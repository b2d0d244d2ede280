namespace Daldevel.RemoteDesktopManager.Business;

public enum SecurityRoleRight
{
    View,
    Edit,
    Execute,
    ExecuteMacrosAndScripts
}

public enum TemporaryAccessResult
{
    Denied,
    Granted
}

/// <summary>
/// A right on one entry, granted until a time.
/// </summary>
public class TemporaryAccess
{
    public Guid ConnectionID { get; set; }

    public SecurityRoleRight Right { get; set; }

    public DateTime Until { get; set; }
}
