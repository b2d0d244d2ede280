/*
 * Starts the WinBox client on macOS for a session entry, passing the connection details as
 * command-line arguments. It first looks for an app named WinBox with the executable
 * Contents/MacOS/WinBox, and when that lookup fails or lands in the Trash, for Winbox-mac with
 * Contents/MacOS/winbox-mac. The arguments are, in order, the host (with :port when the port is
 * positive), user name, password and the OtherParameters field, added through a
 * ProcessArgumentBuilder built with a space.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.AddOn;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.UserControls.AddOn.Common;

namespace RemoteDesktopManager.AddOn
{
    public class WinboxAddOnConnector : BaseSessionAddOnOptionalConnector
    {
        public override ExternalConnectionAddOnResult ConnectExternal(string parameters, Connection session)
        {
            string processPath = "Contents/MacOS/WinBox";
            var path = InstallationPathService.GetFullPathForApplication("WinBox");
            // An empty, whitespace or Trash path switches both the app name and the executable
            // path to the second candidate; only when that also fails is an error shown.
            if (string.IsNullOrEmpty(path) || path.Trim().Length == 0 || path.Contains(".Trash"))
            {
                processPath = "Contents/MacOS/winbox-mac";
                path = InstallationPathService.GetFullPathForApplication("Winbox-mac");
                if (string.IsNullOrEmpty(path) || path.Trim().Length == 0 || path.Contains(".Trash"))
                {
                    UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, "WinBox"));
                    return null;
                }
            }

            var exe = Path.Combine(path, processPath);

            // The executable is checked only inside the bundle that was found; a missing one shows
            // a warning and returns null.
            if (!File.Exists(exe))
            {
                UIService.ShowWarningMessage(MsgResources.UnableToFindTheExecutable);
                return null;
            }
            
            ProcessArgumentBuilder args = new ProcessArgumentBuilder(" ");
            // Example: host "router" with port 8291 gives the first argument "router:8291"; a port
            // of 0 or less passes the host alone.
            if (session.AddOn.Port > 0)
            {
                args.AddSwitch(session.AddOn.Host + ":" + session.AddOn.Port);
            }
            else
            {
                args.AddSwitch(session.AddOn.Host);
            }
            args.AddSwitch(session.AddOn.UserName);
            args.AddSwitch(session.AddOn.Password);
            args.AddSwitch(session.AddOn.GetStringField("OtherParameters",""));
            
            Process.Start(exe, args.ToString());

            // The started process is not tracked; the result carries null.
            return new ExternalConnectionAddOnResult(null);
        }

        public override ISessionEditorUserControl CreateEditor()
        {
            return null;
        }
    }
}
