using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.UserControls.AddOn.Common;

namespace Daldevel.RemoteDesktopManager;

/// <summary>
/// An add-on that opens and closes a VPN client of its own, with an editor for its parameters.
/// </summary>
public abstract class BaseVPNAddOnOpener
{
    public abstract VPNOpenResult Open(string parameters, string oneTimePassword, Connection connection);

    public abstract bool Close(string vpnName, string parameters, Connection connection);

    public abstract IVPNEditorUserControl CreateEditor();
}
