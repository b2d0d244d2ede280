using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager;

public class VPNOpenResult
{
    public VPNOpenResult(bool success, string name, Process process = null)
    {
        Success = success;
        Name = name;
        Process = process;
    }

    public bool Success { get; }

    public string Name { get; }

    /// <summary>
    /// The VPN client's process, when the caller is to watch it.
    /// </summary>
    public Process Process { get; }
}

/// <summary>
/// An add-on that opens and closes a VPN from its XML parameters. Add-ons without credentials keep
/// the defaults: nothing to read, and the parameters unchanged by a set.
/// </summary>
public abstract class BaseVPNAddOnOptional
{
    public abstract string AddOnDescription { get; }

    public abstract Guid AddOnID { get; }

    public abstract string AddOnVersion { get; }

    public abstract string Name { get; }

    public abstract string SvgName { get; }

    public abstract bool SupportCredentials { get; }

    public abstract VPNOpenResult Open(string parameters, string oneTimePassword, Connection connection);

    public abstract bool Close(string vpnName, string parameters, Connection connection);

    public virtual string GetHost(string parameters, Connection connection) => null;

    public virtual string GetUserName(string parameters, Connection connection) => null;

    public virtual string GetPassword(string parameters, Connection connection) => null;

    public virtual string GetDomain(string parameters, Connection connection) => null;

    public virtual string SetHost(string parameters, string host, Connection connection) => parameters;

    public virtual string SetUserName(string parameters, string userName, Connection connection) => parameters;

    public virtual string SetPassword(string parameters, string password, Connection connection) => parameters;

    public virtual string SetDomain(string parameters, string domain, Connection connection) => parameters;
}
