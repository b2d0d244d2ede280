/*
 * Opens a VPN entry in the OpenVPN Connect app on macOS by launching its executable with
 * command-line switches. Open first looks for the profile's id in the client's config.json through
 * GetProfileId. When none is found, it imports the profile, from the stored file path or from
 * inline data written to a temporary .ovpn file, under a display name; it then waits for that
 * launch, reads the id again, deletes the temporary file and tells the client to quit. It then
 * launches the client with --connect-shortcut and the id, optionally minimized, and returns that
 * process with the profile name. Close asks the client to quit, and QuoteArgument keeps each path
 * or name a single argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.UserControls.AddOn.Common;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// OpenVPNConnect add-on.
    /// </summary>
    public class OpenVPNConnectAddOnOpener : BaseVPNAddOnOpener
    {
        private const string APPLICATION_EXECUTABLE = "Contents/MacOS/OpenVPN Connect";
        /// <summary>
        /// GetProfileId reads this file afresh on every lookup, so a profile the client has just
        /// imported is seen.
        /// </summary>
        private readonly string configurationPath;

        /// <summary>
        /// The client keeps its profiles in a JSON state file.
        /// </summary>
        public OpenVPNConnectAddOnOpener()
        {
            configurationPath = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Library/Application Support/OpenVPN Connect/config.json");
        }

        /// <inheritdoc />
        public override bool Close(string vpnName, string parameters, Connection connection)
        {
            // Close returns false without a message when the app is not found, and with a message
            // when the bundle lacks its executable.
            var fullPath = InstallationPathService.GetFullPathForApplication("OpenVPN Connect");
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            var executablePath = Path.Combine(fullPath, APPLICATION_EXECUTABLE);

            if (!File.Exists(executablePath))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheExecutable);
                return false;
            }

            // Closing means running the client's own executable with --quit; true is returned once
            // that launch is started.
            ProcessManager.Start(executablePath, "--quit", true, false, 0, true);

            return true;
        }

        /// <inheritdoc />
        public override IVPNEditorUserControl CreateEditor()
        {
            return null;
        }

        /// <inheritdoc />
        public override VPNOpenResult Open(string parameters, string oneTimePassword, Connection connection)
        {
            var fullPath = InstallationPathService.GetFullPathForApplication("OpenVPN Connect");

            // A path that is empty, only whitespace or inside the Trash counts as not installed.
            if (string.IsNullOrEmpty(fullPath) || fullPath.Trim().Length == 0 || fullPath.Contains(".Trash"))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, "OpenVPN Connect"));
                return null;
            }

            var executablePath = Path.Combine(fullPath, APPLICATION_EXECUTABLE);

            if (!File.Exists(executablePath))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheExecutable);
                return null;
            }

            var cfg = OpenVPNConnectConfiguration.FromXml(parameters);
            var sb = new StringBuilder();

            // One start info serves both the import launch and the connect launch; only Arguments
            // is replaced between them, and UseShellExecute is set to true only on the import
            // path, where it stays set for the connect launch.
            var startInfo = new ProcessStartInfo(executablePath)
            {
                WorkingDirectory = fullPath,
            };

            // An inline profile has no path to be found by, so with no name of its own it is looked
            // up by the entry's name, which it is imported under.
            if (cfg.ProfileType == OpenVPNConnectProfileType.Data && string.IsNullOrEmpty(cfg.ProfileName))
            {
                cfg.ProfileName = connection.GetNameFull();
            }

            // Empty means the profile is not yet imported, or is not found under the name or path
            // used for matching.
            var profileId = GetProfileId(cfg);

            // Importing profile first.
            if (string.IsNullOrEmpty(profileId))
            {
                // A unique temporary name is made even for File profiles; only the Data case
                // writes to it.
                var destinationPath = Path.Combine(FileManager.TempDirectory, System.Guid.NewGuid().ToString() + ".ovpn");
                switch (cfg.ProfileType)
                {
                    case OpenVPNConnectProfileType.File:
                        {
                            if (!File.Exists(cfg.ProfilePath))
                            {
                                // A missing profile file ends Open with null and no message.
                                return null;
                            }

                            sb.Append(" --import-profile=" + QuoteArgument(cfg.ProfilePath));
                            break;
                        }

                    case OpenVPNConnectProfileType.Data:
                        {
                            try
                            {
                                File.WriteAllText(destinationPath, cfg.ProfileData);
                            }
                            catch (Exception ex)
                            {
                                // A write failure is only logged, and the import is still
                                // attempted with that path.
                                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                            }

                            sb.Append(" --import-profile=" + QuoteArgument(destinationPath));
                            break;
                        }
                }

                // From here ProfileName is never empty, so the lookup after the import matches by
                // display name. Example: a File entry with no ProfileName is first searched by
                // path; if absent, it is imported with --name set to the entry's full name and
                // then found by that name.
                var name = !string.IsNullOrEmpty(cfg.ProfileName) ? cfg.ProfileName : connection.GetNameFull();
                cfg.ProfileName = name;
                sb.Append(" --name=" + QuoteArgument(name));
                startInfo.Arguments = sb.ToString();
                startInfo.UseShellExecute = true;

                try
                {
                    // Waits for the import launch to end before config.json is read again; an
                    // exception from the launch ends Open with null.
                    Process.Start(startInfo)?.WaitForExit();
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(ex);
                    return null;
                }

                profileId = GetProfileId(cfg);

                // destinationPath is always set, so deletion is tried after every import;
                // File.Delete does not throw when the file does not exist.
                if (!string.IsNullOrEmpty(destinationPath))
                {
                    try
                    {
                        File.Delete(destinationPath);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentErrorWithoutErrorHandling(ex);
                    }
                }

                // Try disconnect
                ProcessManager.Start(executablePath, "--quit", true, false, 0, true);

                // The client started for the import is told to quit, and the connect launch
                // follows 200 ms later.
                System.Threading.Thread.Sleep(200);
            }

            // The builder is reused, so clearing drops the import switches before the connect
            // switches are added.
            sb.Clear();

            // If the profile still cannot be found after an import, Open returns null without a
            // message.
            if (string.IsNullOrEmpty(profileId))
            {
                return null;
            }

            if (cfg.Minimized)
            {
                sb.Append(" --minimize");
            }

            sb.Append(" --connect-shortcut=" + profileId);
            startInfo.Arguments = sb.ToString();

            var proc = Process.Start(startInfo);

            // The result carries the profile name, which may have been filled in above, and the
            // connect process.
            return new VPNOpenResult(true, cfg.ProfileName, proc);
        }

        /// <summary>
        /// Wraps a value in double quotes so it stays one argument. Example: a\"b becomes "a\\\"b",
        /// and x\ becomes "x\\"; a null value gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;

            foreach (var c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes are held until the next character: before a double quote they are
                // doubled plus one more to escape the quote, before anything else they are written
                // unchanged.
                builder.Append('\\', c == '"' ? (backslashes * 2) + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that the closing quote is not escaped by them.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Finds the client's id for a profile by unwrapping config.json: the persist:root value is
        /// itself a JSON string, its status value is another JSON string, and that one holds
        /// profiles, whose entries each have the profile object as their first child.
        /// </summary>
        private string GetProfileId(OpenVPNConnectConfiguration configuration)
        {
            var ret = string.Empty;

            string content;
            try
            {
                content = FileUtils.ReadAllText(Path.GetFullPath(configurationPath));
            }
            catch (Exception ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                // A read failure is logged and treated as not found; malformed JSON in the parses
                // below is not caught here and propagates out.
                return string.Empty;
            }

            var status = JObject.Parse(content)["persist:root"]?.Value<string>();
            if (status == null)
            {
                return string.Empty;
            }

            var profiles = JObject.Parse(status)["status"]?.Value<string>();
            if (profiles == null)
            {
                return string.Empty;
            }

            var jo = JObject.Parse(profiles);

            if (jo["profiles"] == null)
            {
                return string.Empty;
            }

            foreach (var item in jo["profiles"])
            {
                var profile = item.First;

                var profileName = profile?["profileDisplayName"]?.Value<string>();

                var path = profile?["filePath"]?.Value<string>();

                // Match rule: with no ProfileName, filePath must equal ProfilePath exactly;
                // otherwise profileDisplayName must equal ProfileName and the path is ignored.
                if (string.IsNullOrEmpty(configuration.ProfileName))
                {
                    if (configuration.ProfilePath != path)
                    {
                        continue;
                    }
                }
                else
                {
                    if (configuration.ProfileName != profileName)
                    {
                        continue;
                    }
                }

                // The first match wins; a match without an id yields an empty string, the same as
                // no match.
                ret = profile?["id"]?.Value<string>() ?? string.Empty;
                break;
            }

            return ret;
        }
    }
}
