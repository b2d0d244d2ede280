/*
 * Enum of install states: not installed, installed, or needing an update.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum ExtensionStatus
    {
        NotInstalled,
        Installed,
        NeedUpdate
    }
}
