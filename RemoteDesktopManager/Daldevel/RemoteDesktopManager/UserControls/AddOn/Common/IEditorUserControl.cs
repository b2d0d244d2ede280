namespace Daldevel.RemoteDesktopManager.UserControls.AddOn.Common;

/// <summary>
/// The view that edits a VPN add-on's parameters.
/// </summary>
public interface IVPNEditorUserControl
{
}

/// <summary>
/// The view that edits a session add-on's parameters.
/// </summary>
public interface ISessionEditorUserControl
{
}
