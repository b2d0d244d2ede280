/*
 * Carries the terminal connection type chosen for a batch conversion; it is passed to the action
 * as its BatchActionParameter.
 */
namespace Daldevel.RemoteDesktopManager.Business;

public enum BatchActionDaldevelTerminalConnectionType
{
    Auto,
    Local,
    SSHShell,
    Telnet
}

public class BatchActionConvertPuttyRebexToDaldevelTerminalParameter : BatchActionParameter
{
    public BatchActionDaldevelTerminalConnectionType ConnectionType { get; set; }
}
