/*
 * Describes one application of the product line through fixed values for its name, type, tracking
 * code and purchase page. RemoteDesktopManagerDescriptor supplies those values for Remote Desktop
 * Manager.
 */
namespace Daldevel.RemoteDesktopManager.Business;

public enum ApplicationType
{
    RemoteDesktopManager,
    Agent,
    Importer
}

/// <summary>
/// What tells one application of the product line from another.
/// </summary>
public abstract class ApplicationDescriptor
{
    public abstract string ApplicationName { get; }

    public abstract ApplicationType ApplicationType { get; }

    public abstract string TrackingCode { get; }

    public abstract string WebSiteBuy { get; }
}

public class RemoteDesktopManagerDescriptor : ApplicationDescriptor
{
    public override string ApplicationName => "Remote Desktop Manager";

    public override ApplicationType ApplicationType => ApplicationType.RemoteDesktopManager;

    public override string TrackingCode => "rdm-mac";

    public override string WebSiteBuy => "https://daldevel.com/remote-desktop-manager/buy";
}
