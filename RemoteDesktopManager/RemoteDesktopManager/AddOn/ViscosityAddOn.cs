/*
 * Connects and disconnects a Viscosity VPN connection by building short AppleScript snippets that
 * name the connection stored in the entry's parameters. Open starts Viscosity if it is not running
 * and then asks it to connect; Close asks it to disconnect only when it is already running. Both
 * run the script in-process and show the script's brief error message when one comes back, yet
 * still report success. Only the connection name is read from the parameters, and credentials are
 * not supported.
 */
using System;
using System.Reflection;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.AddOn;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Foundation;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Viscosity add-on.
    /// </summary>
    public sealed class ViscosityAddOn : BaseVPNAddOnOptional
    {
        private const string DEFAULT_PATH = "Viscosity";
        private const string APPLICATION_NAME = "Viscosity";
        private const string APPLICATION_EXECUTABLE = "Viscosity.exe";

        /// <summary>
        /// Gets the VPN add-on description.
        /// </summary>
        public override string AddOnDescription
        {
            get { return "Viscosity AddOn"; }
        }

        /// <summary>
        /// Gets the VPN add-on identifier.
        /// </summary>
        public const string ADDON_ID = "{F034DFCD-DCE6-4E56-9C5D-C243689360AC}";

        /// <inheritdoc />
        public override Guid AddOnID
        {
            // A new Guid is parsed on each call, but it always holds the same value from ADDON_ID.
            get { return new Guid(ADDON_ID); }
        }

        /// <inheritdoc />
        public override string AddOnVersion
        {
            // The version comes from the assembly that holds this sealed type.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        /// <inheritdoc />
        public override string Name
        {
            get { return "Viscosity"; }
        }

        /// <inheritdoc />
        public override bool SupportCredentials
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override string SvgName
        {
            get { return SvgNames.Viscosity; }
        }

        /// <inheritdoc />
        public override bool Close(string vpnName, string parameters, Connection connection)
        {
            var applicationPath = InstallationPathService.GetFullPathForApplication(APPLICATION_NAME);

            var configuration = ViscosityConfiguration.FromXml(parameters);
            var script = new StringBuilder();
            // The whole disconnect sits inside this check, so Close never starts Viscosity just to
            // send a disconnect.
            script.AppendLine($"if application \"{APPLICATION_NAME}\" is running then");
            // The name is escaped as it goes into an AppleScript string; a null name yields an
            // empty one.
            script.AppendLine($"\ttell application \"{APPLICATION_NAME}\" to disconnect \"{configuration.ConnectionName?.Escape()}\"");
            script.AppendLine("end if");

            var appleScript = new NSAppleScript(script.ToString());
            appleScript.ExecuteAndReturnError(out var dictionary);

            // A non-null error dictionary means the script failed; the message is shown, but Close
            // still returns true.
            if (dictionary != null)
            {
                // String interpolation turns a missing brief message into an empty string rather
                // than throwing.
                var error = $"{dictionary.ValueForKey(Client.FoundationConstants.NSAppleScriptErrorBriefMessage)}";
                UIService.ShowErrorMessage(error);
            }

            return true;
        }

        /// <inheritdoc />
        public override VPNOpenResult Open(string parameters, string oneTimePassword, Connection connection)
        {
            var applicationPath = InstallationPathService.GetFullPathForApplication(APPLICATION_NAME);

            var configuration = ViscosityConfiguration.FromXml(parameters);

            var script = new StringBuilder();
            // The app is activated first so that the connect command below reaches a running
            // instance.
            script.AppendLine($"if application \"{APPLICATION_NAME}\" is not running then");
            script.AppendLine($"\ttell application \"{APPLICATION_NAME}\" to activate");
            script.AppendLine("end if");
            // Running is checked again after activation, so the connect command is sent only when
            // the app is up.
            script.AppendLine($"if application \"{APPLICATION_NAME}\" is running then");
            script.AppendLine($"\ttell application \"{APPLICATION_NAME}\" to connect \"{configuration.ConnectionName?.Escape()}\"");
            script.AppendLine("end if");

            var appleScript = new NSAppleScript(script.ToString());
            appleScript.ExecuteAndReturnError(out var dictionary);

            // Script errors are shown but do not stop the open from reporting success.
            if (dictionary != null)
            {
                var error = $"{dictionary.ValueForKey(Client.FoundationConstants.NSAppleScriptErrorBriefMessage)}";
                UIService.ShowErrorMessage(error);
            }

            // The result carries the connection name and no process, because the app is driven by
            // script rather than started as a tracked process.
            return new VPNOpenResult(true, configuration.ConnectionName);
        }
    }
}
