using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.UserControls.AddOn.Common;

namespace Daldevel.RemoteDesktopManager.AddOn;

public class ExternalConnectionAddOnResult
{
    public ExternalConnectionAddOnResult(Process process)
    {
        Process = process;
    }

    /// <summary>
    /// The program that runs the session, when the caller is to watch it.
    /// </summary>
    public Process Process { get; }
}

/// <summary>
/// An add-on that runs a session in an external program.
/// </summary>
public abstract class BaseSessionAddOnOptionalConnector
{
    public abstract ExternalConnectionAddOnResult ConnectExternal(string parameters, Connection session);

    public abstract ISessionEditorUserControl CreateEditor();
}
