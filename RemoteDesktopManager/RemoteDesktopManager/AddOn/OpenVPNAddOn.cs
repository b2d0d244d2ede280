/*
 * Connects a stored OpenVPN entry through the Tunnelblick app on macOS by driving it with files,
 * its preferences list and AppleScript. Each getter and setter parses the entry's XML parameters
 * with OpenVPNConfiguration.FromXml, and passwords are kept encrypted under ADDON_ID. Open exports
 * the configuration into a .tblk folder under the user's Tunnelblick configurations directory and
 * refreshes the per-user copy. It then quits any running Tunnelblick, sets the configuration's
 * downroot keys in the Tunnelblick plist, counts SecurityAgent windows and asks Tunnelblick to
 * connect. Last, it runs a script that fills the authorization, login and passphrase windows as
 * they appear; the SecurityAgent count must be taken before the connect call, because that script
 * treats any rise over it as a new authorization prompt.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.AddOn;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.ProxyHelpers;
using Daldevel.RemoteDesktopManager.UserControls.AddOn.Common;
using Foundation;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// openvpn add-on
    /// </summary>
    public class OpenVPNAddOn : BaseVPNAddOnOptional
    {
        private const string DEFAULT_PATH = "Tunnelblick.app";
        private const string APPLICATION_NAME = "Tunnelblick";
        private const string APPLICATION_EXECUTABLE = "Contents/MacOS/Tunnelblick";

        // Tunnelblick uses the following directory to store its configurations and preferences.
        private readonly string configurationsDirectoryPath;
        /// <summary>
        /// Property list of Tunnelblick preferences that SkipWarningAboutDownroot loads, updates
        /// and writes back as a whole.
        /// </summary>
        private readonly string preferencesPath;

        public OpenVPNAddOn()
        {
            // Both paths are built from HOME once, when the add-on is created; if HOME is unset,
            // Path.Combine receives null and throws.
            var home = Environment.GetEnvironmentVariable("HOME");
            configurationsDirectoryPath = Path.Combine(home, "Library/Application Support/Tunnelblick/Configurations");
            preferencesPath = Path.Combine(home, "Library/Preferences/net.tunnelblick.tunnelblick.plist");
        }

        /// <summary>
        /// The add-on identifier.
        /// </summary>
        public const string ADDON_ID = "{B08CDFE8-EDE0-11DE-A218-D84256D89593}";

        /// <inheritdoc />
        public override string AddOnDescription
        {
            get { return "OpenVPN AddOn"; }
        }

        /// <inheritdoc />
        public override Guid AddOnID
        {
            // Parsed from ADDON_ID on each read, so the identifier always matches the value handed
            // to Encrypt and Decrypt.
            get { return new Guid(ADDON_ID); }
        }

        /// <inheritdoc />
        public override string AddOnVersion
        {
            // Reports the version of the assembly this class is compiled into, not a version of
            // Tunnelblick.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <inheritdoc />
        public override string Name
        {
            get { return "OpenVPN"; }
        }

        /// <inheritdoc />
        public override bool SupportCredentials
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override string SvgName
        {
            get { return SvgNames.OpenVPN; }
        }

        /// <inheritdoc />
        public override bool Close(string vpnName, string parameters, Connection connection)
        {
            // Nothing is disconnected here: closing reports success without touching Tunnelblick.
            return true;
        }

        /// <summary>
        /// Gets the hide connect status.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <returns>True - hide.</returns>
        public bool GetHideConnectStatus(string parameter)
        {
            var cfg = OpenVPNConfiguration.FromXml(parameter);
            return cfg.HideConnectStatus;
        }

        /// <inheritdoc />
        public override string GetHost(string parameters, Connection connection)
        {
            var cfg = OpenVPNConfiguration.FromXml(parameters);
            // The host reported for the entry is the configuration's name, the same value Open
            // builds the Tunnelblick configuration name from.
            return cfg.Name;
        }

        /// <inheritdoc />
        public override string GetPassword(string parameters, Connection connection)
        {
            var cfg = OpenVPNConfiguration.FromXml(parameters);

            // When the entry does not keep credentials, null is returned even if an encrypted
            // password is present in the XML.
            if (!cfg.AuthStoreCredentials)
            {
                return null;
            }

            // Decrypt gets ADDON_ID, the same value SetPassword passes to Encrypt, so a password
            // stored by SetPassword comes back here.
            return AddOnService.Decrypt(cfg.AuthPasswordEncrypted, ADDON_ID);
        }

        /// <inheritdoc />
        public override string GetUserName(string parameters, Connection connection)
        {
            var cfg = OpenVPNConfiguration.FromXml(parameters);

            // Same rule as GetPassword: an entry that does not keep credentials yields null rather
            // than its stored user name.
            if (!cfg.AuthStoreCredentials)
            {
                return null;
            }

            return cfg.AuthUserName;
        }

        /// <inheritdoc />
        public override VPNOpenResult Open(string parameters, string oneTimePassword, Connection connection)
        {
            // Resolves the Tunnelblick app bundle; a path that is empty, only whitespace or inside
            // the Trash counts as not installed and ends Open with a message.
            var appPath = InstallationPathService.GetFullPathForApplication(APPLICATION_NAME);

            if (string.IsNullOrEmpty(appPath) || appPath.Trim().Length == 0 || appPath.Contains(".Trash"))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, APPLICATION_NAME));
                return null;
            }

            // When CheckAssistiveAccessEnabled reports false, Open stops with null and shows no
            // message of its own, because every later step scripts other apps' windows through
            // System Events.
            if (!ApplicationManager.CheckAssistiveAccessEnabled())
            {
                return null;
            }

            // Step 1: Export OpenVPN configuration.
            var cfg = OpenVPNConfiguration.FromXml(parameters);

            // Example: a configuration named Office gives "Remote Desktop Manager - Office Test"
            // and the folder "Remote Desktop Manager - Office Test.tblk"; ConnectTunnelblick and
            // SkipWarningAboutDownroot use the same name.
            var configurationName = $"Remote Desktop Manager - {cfg.Name} Test";
            var connectionFilePath = $"{configurationName}.tblk";
            // Resolves to <home>/Library/Application
            // Support/Tunnelblick/Configurations/<name>.tblk/Contents/Resources, the folder Export
            // writes into.
            var resourcesDirectoryPath = Path.Combine(configurationsDirectoryPath, connectionFilePath, "Contents/Resources");

            OpenVPNHelper.Export(cfg, resourcesDirectoryPath, false);

            // We copy the connection file in order to link it to the current user. A copy that an
            // earlier open left would keep its old settings, so it is removed first; when it cannot
            // be, the open stops.
            var userConnectionFilePath = Path.Combine("/Library/Application Support/Tunnelblick/Users", System.Environment.UserName, connectionFilePath);
            // Directory.Exists is used because a .tblk is a folder; removeError is read only when
            // Remove returns false.
            if (Directory.Exists(userConnectionFilePath) && !Foundation.NSFileManager.DefaultManager.Remove(userConnectionFilePath, out var removeError))
            {
                UIService.ShowErrorMessage(removeError.LocalizedDescription);
                return null;
            }

            // Copies the whole .tblk folder into the per-user location; a failed copy is only
            // logged silently and the open carries on.
            if (!Foundation.NSFileManager.DefaultManager.Copy(Path.Combine(configurationsDirectoryPath, connectionFilePath), userConnectionFilePath, out var fileManagerError))
            {
                LogManager.LogSilentError(fileManagerError.LocalizedDescription);
            }

            // While we cannot login yet, we want to force quit Tunnelblick to free any modal window.
            QuitTunnelblick();

            // Sets this configuration's skip-warning key to true and its downroot-plugin key to
            // true in the plist, after Tunnelblick has been told to quit.
            SkipWarningAboutDownroot(configurationName, true);

            // Step 3: Prepare for connecting.
            var securityAgentWindowsCount = GetSecurityAgentWindowsCount();

            // Step 4: Connect.
            ConnectTunnelblick(configurationName);

            // Step 5: Password and key passphrase.
            // By default, we don't have the administrator password.
            HandleConnectionSteps(
                string.Empty,
                cfg.AuthUserName,
                AddOnService.Decrypt(cfg.AuthPasswordEncrypted, ADDON_ID),
                AddOnService.Decrypt(cfg.KeyPasswordEncrypted, ADDON_ID),
                securityAgentWindowsCount);

            // Every path through Open returns null, this final one included.
            return null;
        }

        /// <inheritdoc />
        public override string SetPassword(string parameters, string password, Connection connection)
        {
            var cfg = OpenVPNConfiguration.FromXml(parameters);
            // Only the password changes; the result is the whole configuration as new XML, and the
            // change exists only in that returned string.
            cfg.AuthPasswordEncrypted = AddOnService.Encrypt(password, ADDON_ID);
            return cfg.ToXml();
        }

        /// <inheritdoc />
        public override string SetUserName(string parameters, string userName, Connection connection)
        {
            var cfg = OpenVPNConfiguration.FromXml(parameters);
            // As with SetPassword, the new user name exists only in the returned XML.
            cfg.AuthUserName = userName;
            return cfg.ToXml();
        }

        /// <summary>
        /// Quits Tunnelblick through System Events only when its process exists, then waits one
        /// second inside the script; any script error goes into dictionary and is not read.
        /// </summary>
        private void QuitTunnelblick()
        {
            var script = new StringBuilder();
            script.AppendLine("tell application \"System Events\"");
            script.AppendLine($"\tif process \"{APPLICATION_NAME}\" exists then");
            script.AppendLine($"\t\ttell application \"{APPLICATION_NAME}\" to quit");
            script.AppendLine("\t\tdelay 1");
            script.AppendLine("\tend if");
            script.AppendLine("end tell");

            var appleScript = new NSAppleScript(script.ToString());
            appleScript.ExecuteAndReturnError(out var dictionary);
        }

        private void ConnectTunnelblick(string configurationName)
        {
            // The name must equal the exported configurationName, since Tunnelblick is told to
            // connect to a configuration by that name; it passes through Escape before being
            // placed inside the quoted literal.
            var appleScript = new NSAppleScript($"tell application \"{APPLICATION_NAME}\" to connect \"{configurationName.Escape()}\"");
            appleScript.ExecuteAndReturnError(out var dictionary);
        }

        /// <summary>
        /// Builds and runs one AppleScript that waits for prompts after the connect request and
        /// fills them in order: a new SecurityAgent window gets adminPassword, the Tunnelblick
        /// login window gets username and password, and the passphrase window gets passphrase. Each
        /// value passes through Escape before going inside a quoted literal.
        /// </summary>
        private void HandleConnectionSteps(string adminPassword, string username, string password, string passphrase, int securityAgentWindowsCount)
        {
            var script = new StringBuilder();
            // Both properties start at the count taken before connecting; the script raises
            // securityAgentWindowsCount as it polls and compares it against the initial value.
            script.AppendLine($"property initialSecurityAgentWindowsCount : {securityAgentWindowsCount}");
            script.AppendLine($"property securityAgentWindowsCount : {securityAgentWindowsCount}");
            script.AppendLine("property tunnelblickLoginWindow : null");
            script.AppendLine("property tunnelblickPassphraseWindow : null");
            // Each wait loop sleeps one second per turn and stops once theDelay reaches maxDelay:
            // theDelay goes 0, 1, 2, 3, 4, 5, so a phase waits about 5 seconds at most.
            script.AppendLine("property maxDelay : 5");
            // Window titles are matched exactly; a Tunnelblick window with any other title is
            // ignored.
            script.AppendLine("property loginWindowName : \"Tunnelblick: Login Required\"");
            script.AppendLine("property passphraseWindowName : \"Tunnelblick: Passphrase Required\"");
            script.AppendLine();
            script.AppendLine("tell application \"System Events\"");
            script.AppendLine("\tset theDelay to 0");
            script.AppendLine();
            // Counting is wrapped in try, so a missing SecurityAgent process leaves the previous
            // count in place instead of stopping the script.
            script.AppendLine("\ttry");
            script.AppendLine("\t\tset securityAgentWindowsCount to count of windows of process \"SecurityAgent\"");
            script.AppendLine("\tend try");
            script.AppendLine();
            // First phase: waits until SecurityAgent gains a window or a Tunnelblick login or
            // passphrase window is found, whichever comes first.
            script.AppendLine("\trepeat until (securityAgentWindowsCount > initialSecurityAgentWindowsCount) or (tunnelblickLoginWindow is not null) or (tunnelblickPassphraseWindow is not null) or (theDelay ≥ maxDelay)");
            script.AppendLine("\t\tdelay 1");
            script.AppendLine();
            script.AppendLine("\t\ttry");
            script.AppendLine("\t\t\tset securityAgentWindowsCount to count of windows of process \"SecurityAgent\"");
            script.AppendLine("\t\tend try");
            script.AppendLine();
            script.AppendLine($"\t\trepeat with tunnelblickWindow in windows of process \"{APPLICATION_NAME}\"");
            script.AppendLine("\t\t\tif name of tunnelblickWindow is equal to loginWindowName then");
            script.AppendLine("\t\t\t\tset tunnelblickLoginWindow to tunnelblickWindow");
            script.AppendLine("\t\t\t\texit repeat");
            script.AppendLine("\t\t\tend if");
            script.AppendLine();
            script.AppendLine("\t\t\tif name of tunnelblickWindow is equal to passphraseWindowName then");
            script.AppendLine("\t\t\t\tset tunnelblickPassphraseWindow to tunnelblickWindow");
            script.AppendLine("\t\t\t\texit repeat");
            script.AppendLine("\t\t\tend if");
            script.AppendLine("\t\tend repeat");
            script.AppendLine();
            script.AppendLine("\t\tset theDelay to theDelay + 1");
            script.AppendLine("\tend repeat");
            script.AppendLine();
            // If nothing appeared in time, the script ends without filling anything.
            script.AppendLine("\tif (theDelay ≥ maxDelay) then");
            script.AppendLine("\t\treturn");
            script.AppendLine("\tend if");
            script.AppendLine();
            // An extra SecurityAgent window means an authorization prompt came first: it is filled
            // with adminPassword (empty when called from Open), OK is clicked, and a second wait
            // of up to 5 seconds looks for the Tunnelblick login or passphrase window.
            script.AppendLine("\tif (securityAgentWindowsCount > initialSecurityAgentWindowsCount) then");
            script.AppendLine("\t\ttell process \"SecurityAgent\"");
            // The window numbered by the count just read is taken as the new one.
            script.AppendLine("\t\t\tset securityAgentWindow to window securityAgentWindowsCount");
            script.AppendLine();
            script.AppendLine("\t\t\tif exists (text field 2 of securityAgentWindow) then");
            script.AppendLine($"\t\t\t\tset value of text field 2 of window 1 to \"{adminPassword.Escape()}\"");
            script.AppendLine("\t\t\tend if");
            script.AppendLine();
            script.AppendLine("delay 1");
            script.AppendLine();
            script.AppendLine("\t\t\tif exists (button \"OK\" of securityAgentWindow) then");
            script.AppendLine("\t\t\t\tclick button \"OK\" of securityAgentWindow");
            script.AppendLine("\t\t\tend if");
            script.AppendLine("\t\tend tell");
            script.AppendLine();
            script.AppendLine("\t\tset theDelay to 0");
            script.AppendLine("\t\trepeat until (tunnelblickLoginWindow is not null) or (tunnelblickPassphraseWindow is not null) or (theDelay ≥ maxDelay)");
            script.AppendLine("\t\t\tdelay 1");
            script.AppendLine();
            script.AppendLine($"\t\t\ttell process \"{APPLICATION_NAME}\"");
            script.AppendLine("\t\t\t\trepeat with tunnelblickWindow in windows");
            script.AppendLine("\t\t\t\t\tif name of tunnelblickWindow is equal to loginWindowName then");
            script.AppendLine("\t\t\t\t\t\tset tunnelblickLoginWindow to tunnelblickWindow");
            script.AppendLine("\t\t\t\t\t\texit repeat");
            script.AppendLine("\t\t\t\t\tend if");
            script.AppendLine();
            script.AppendLine("\t\t\t\t\tif name of tunnelblickWindow is equal to passphraseWindowName then");
            script.AppendLine("\t\t\t\t\t\tset tunnelblickPassphraseWindow to tunnelblickWindow");
            script.AppendLine("\t\t\t\t\t\texit repeat");
            script.AppendLine("\t\t\t\t\tend if");
            script.AppendLine("\t\t\t\tend repeat");
            script.AppendLine();
            script.AppendLine("\t\t\t\tset theDelay to theDelay + 1");
            script.AppendLine("\t\t\tend tell");
            script.AppendLine("\t\tend repeat");
            script.AppendLine();
            script.AppendLine("\t\tif (theDelay ≥ maxDelay) then");
            script.AppendLine("\t\t\treturn");
            script.AppendLine("\t\tend if");
            script.AppendLine("\tend if");
            script.AppendLine();
            // Login window: username into field 1 and password into field 2, a one-second pause,
            // OK, then up to 5 seconds of waiting for a passphrase window to follow.
            script.AppendLine($"\ttell process \"{APPLICATION_NAME}\"");
            script.AppendLine("\t\tif tunnelblickLoginWindow is not null then");
            script.AppendLine("\t\t\tif exists (text field 1 of tunnelblickLoginWindow) then");
            script.AppendLine($"\t\t\t\tset value of text field 1 of tunnelblickLoginWindow to \"{username.Escape()}\"");
            script.AppendLine("\t\t\tend if");
            script.AppendLine();
            script.AppendLine("\t\t\tif exists (text field 2 of tunnelblickLoginWindow) then");
            script.AppendLine($"\t\t\t\tset value of text field 2 of tunnelblickLoginWindow to \"{password.Escape()}\"");
            script.AppendLine("\t\t\tend if");
            script.AppendLine();
            script.AppendLine("delay 1");
            script.AppendLine();
            script.AppendLine("\t\t\tif exists (button \"OK\" of tunnelblickLoginWindow) then");
            script.AppendLine("\t\t\t\tclick button \"OK\" of tunnelblickLoginWindow");
            script.AppendLine("\t\t\tend if");
            script.AppendLine("\t\t\tset theDelay to 0");
            script.AppendLine();
            // Only the passphrase title is watched now; if it never shows, the script ends after
            // the login.
            script.AppendLine("\t\t\trepeat until (tunnelblickPassphraseWindow is not null) or (theDelay ≥ maxDelay)");
            script.AppendLine("\t\t\t\tdelay 1");
            script.AppendLine("\t\t\t\trepeat with tunnelblickWindow in windows");
            script.AppendLine("\t\t\t\t\tif name of tunnelblickWindow is equal to passphraseWindowName then");
            script.AppendLine("\t\t\t\t\t\tset tunnelblickPassphraseWindow to tunnelblickWindow");
            script.AppendLine("\t\t\t\t\t\texit repeat");
            script.AppendLine("\t\t\t\t\tend if");
            script.AppendLine("\t\t\t\tend repeat");
            script.AppendLine("\t\t\t\tset theDelay to theDelay + 1");
            script.AppendLine("\t\t\tend repeat");
            script.AppendLine();
            script.AppendLine("\t\t\tif (theDelay ≥ maxDelay) then");
            script.AppendLine("\t\t\t\treturn");
            script.AppendLine("\t\t\tend if");
            script.AppendLine("\t\tend if");
            script.AppendLine();
            // Reached straight from the first phase or after the login; the key passphrase goes
            // into field 1 and OK is clicked after a one-second pause.
            script.AppendLine("\t\tif tunnelblickPassphraseWindow is not null then");
            script.AppendLine("\t\t\tif exists (text field 1 of tunnelblickPassphraseWindow) then");
            script.AppendLine($"\t\t\t\tset value of text field 1 of tunnelblickPassphraseWindow to \"{passphrase.Escape()}\"");
            script.AppendLine("\t\t\tend if");
            script.AppendLine();
            script.AppendLine("delay 1");
            script.AppendLine();
            script.AppendLine("\t\t\tif exists (button \"OK\" of tunnelblickPassphraseWindow) then");
            script.AppendLine("\t\t\t\tclick button \"OK\" of tunnelblickPassphraseWindow");
            script.AppendLine("\t\t\tend if");
            script.AppendLine("\t\tend if");
            script.AppendLine("\tend tell");
            script.AppendLine("end tell");

            var appleScript = new NSAppleScript(script.ToString());
            // Script errors land in dictionary and are not inspected, so Open continues the same
            // way whether the fill worked or not.
            appleScript.ExecuteAndReturnError(out var dictionary);
        }

        /// <summary>
        /// Returns SecurityAgent's current window count, or 0 when the process does not exist or
        /// counting fails inside the script.
        /// </summary>
        private int GetSecurityAgentWindowsCount()
        {
            var script = new StringBuilder();

            script.AppendLine("tell application \"System Events\"");
            script.AppendLine("\tif process \"SecurityAgent\" exists then");
            script.AppendLine("\t\ttry");
            script.AppendLine("\t\t\treturn count of windows of process \"SecurityAgent\"");
            script.AppendLine("\t\ton error");
            script.AppendLine("\t\t\treturn 0");
            script.AppendLine("\t\tend try");
            script.AppendLine("\telse");
            script.AppendLine("\t\treturn 0");
            script.AppendLine("\tend if");
            script.AppendLine("end tell");

            var appleScript = new NSAppleScript(script.ToString());
            var appleEventDescriptor = appleScript.ExecuteAndReturnError(out var dictionary);

            // A non-null error dictionary means the script itself failed, which also yields 0;
            // otherwise the descriptor's integer is the count.
            return dictionary == null ? appleEventDescriptor.Int32Value : 0;
        }

        /// <summary>
        /// Example: for "Remote Desktop Manager - Office Test" the keys are "Remote Desktop Manager
        /// - Office Test-skipWarningAboutDownroot", always set to true, and "Remote Desktop Manager
        /// - Office Test-useDownRootPlugin", set to useDownRootPlugin.
        /// </summary>
        private void SkipWarningAboutDownroot(string configurationName, bool useDownRootPlugin)
        {
            var skipKey = new NSString($"{configurationName}-skipWarningAboutDownroot");
            var useKey = new NSString($"{configurationName}-useDownRootPlugin");
            NSMutableDictionary preferences;

            // An existing file is loaded so that other Tunnelblick settings survive the rewrite;
            // with no file, a new empty dictionary is written.
            if (File.Exists(preferencesPath))
            {
                preferences = new NSMutableDictionary(preferencesPath);
            }
            else
            {
                preferences = new NSMutableDictionary();
            }

            // Existing keys are overwritten and missing ones added, so repeated opens leave one
            // value per key.
            if (preferences.ContainsKey(skipKey))
            {
                preferences.SetValueForKey(NSNumber.FromBoolean(true), skipKey);
            }
            else
            {
                preferences.Add(skipKey, NSNumber.FromBoolean(true));
            }

            if (preferences.ContainsKey(useKey))
            {
                preferences.SetValueForKey(NSNumber.FromBoolean(useDownRootPlugin), useKey);
            }
            else
            {
                preferences.Add(useKey, NSNumber.FromBoolean(useDownRootPlugin));
            }

            // Writes the whole dictionary back with the atomic flag, replacing the previous file.
            preferences.WriteToFile(preferencesPath, true);
        }

        /// <summary>
        /// Fills credential parameters for one prompt type from the configuration, both types
        /// taking SendCredentialsTimeout, and hands them with the configuration to
        /// OpenVPNHelper.SendCredentials; any other type sends the parameters at their defaults.
        /// </summary>
        private void SendKeys(OpenVPNConfiguration configuration, OpenVPNCredentialTypes type)
        {
            var credentialsParameters = new OpenVPNCredentialsParameters();

            switch (type)
            {
                case OpenVPNCredentialTypes.AuthUserPass:
                    // Password for user authentication. (username and password)
                    credentialsParameters.UserName = configuration.AuthUserName;
                    credentialsParameters.Password = AddOnService.Decrypt(configuration.AuthPasswordEncrypted, ADDON_ID);
                    credentialsParameters.Timeout = configuration.SendCredentialsTimeout;
                    credentialsParameters.Type = OpenVPNCredentialTypes.AuthUserPass;
                    break;
                case OpenVPNCredentialTypes.PrivateKeyPassphrase:
                    // Password for client private key.
                    credentialsParameters.UserName = string.Empty;
                    credentialsParameters.Password = AddOnService.Decrypt(configuration.KeyPasswordEncrypted, ADDON_ID);
                    credentialsParameters.Timeout = configuration.SendCredentialsTimeout;
                    credentialsParameters.Type = OpenVPNCredentialTypes.PrivateKeyPassphrase;
                    break;
            }

            OpenVPNHelper.SendCredentials(configuration, credentialsParameters);
        }
    }
}
