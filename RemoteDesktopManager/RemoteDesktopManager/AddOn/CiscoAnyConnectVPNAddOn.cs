/*
 * Drives the client as a launched process by typing answers into its prompts one at a time.
 * StartProcess starts the application with connect and the quoted host; SendCredentials answers
 * the prompts up to authentication and SendAfterCredentials the ones after it, so callers run them
 * in that order. Every step quits when its configuration or process is null. HasExited treats a
 * null or unreadable process as exited, which stops further typing.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Foundation;
using System;
using System.Diagnostics;
using System.Globalization;

namespace RemoteDesktopManager.AddOn
{
    public partial class CiscoAnyConnectVPNAddOn : BaseVPNAddOnOptional
    {
        /// <summary>
        /// credentialsConnectAnyway holds when connect-anyway is not set before authentication or
        /// its mode includes the credentials window. With ConnectAnywayBeforeAuthentication set and
        /// mode WebBrowserAndCredentialsWindow, the matching flag in SendCredentials is also true,
        /// so the confirmation is answered in both methods.
        /// </summary>
        public static void SendAfterCredentials(CiscoAnyConnectVPNConfiguration configuration, Process process)
        {
            if (configuration == null || process == null)
            {
                return;
            }

            bool credentialsConnectAnyway = !configuration.ConnectAnywayBeforeAuthentication || (configuration.ConnectAnywayAuthenticationMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.CredentialsWindow || configuration.ConnectAnywayAuthenticationMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.WebBrowserAndCredentialsWindow);

            // Declines a certificate prompt that comes on connect, but only when a group number is
            // sent and the configured answer is no.
            if (configuration.SpecifyGroupNumber && configuration.CertificateSecondPromptMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectCertificateSecondPromptMode.OnConnect && configuration.DigitalCertificateAnswer && !configuration.DigitalCertificateAnswerYes)
            {
                SendMessage(process, "n");
            }

            if (configuration.ConnectAnywayConfirmation && credentialsConnectAnyway)
            {
                // The key is chosen by ConnectAnywayAuthenticationWindow: Tab then Enter when it
                // includes the credentials window, otherwise a typed y.
                if (configuration.ConnectAnywayAuthenticationWindow == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.CredentialsWindow || configuration.ConnectAnywayAuthenticationWindow == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.WebBrowserAndCredentialsWindow)
                {
                    SendTab(process);
                }
                else
                {
                    SendMessage(process, "y");
                }
            }
        }

        /// <summary>
        /// Answers prompts in a fixed order: PIN for web-browser mode, connect-anyway, certificate
        /// y or n, group number, username, password, then PIN for credentials-window mode. Each
        /// answer ends with Enter, so this order must match the order in which the client asks.
        /// </summary>
        public static void SendCredentials(CiscoAnyConnectVPNConfiguration configuration, Process process)
        {
            if (configuration == null || process == null)
            {
                return;
            }

            bool connectAnywayWebBrowser = configuration.ConnectAnywayBeforeAuthentication && (configuration.ConnectAnywayAuthenticationMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.WebBrowser || configuration.ConnectAnywayAuthenticationMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.WebBrowserAndCredentialsWindow);

            if (configuration.SendPin && configuration.SendPinMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSendPinMode.WebBrowser)
            {
                SendMessage(process, configuration.Pin);
                // AfterPinWaitTime is in seconds; 2 gives a 2,000 ms pause.
                Kernel.UIService.Sleep(configuration.AfterPinWaitTime * 1_000);
            }

            if (configuration.ConnectAnywayConfirmation && connectAnywayWebBrowser)
            {
                if (configuration.ConnectAnywayAuthenticationWindow == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.WebBrowser || configuration.ConnectAnywayAuthenticationWindow == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectConnectAnywayAuthenticationMode.WebBrowserAndCredentialsWindow)
                {
                    SendTab(process);
                }
                else
                {
                    SendMessage(process, "y");
                }
            }

            if (configuration.DigitalCertificateAnswer)
            {
                SendMessage(process, configuration.DigitalCertificateAnswerYes ? "y" : "n");
            }

            if (configuration.SpecifyGroupNumber)
            {
                // Formatted with the invariant culture so the typed digits do not depend on the
                // user's locale.
                SendMessage(process, configuration.GroupNumber.ToString(CultureInfo.InvariantCulture));

                // In AfterGroupNumber mode with a no answer, a second n follows the group number.
                if (configuration.CertificateSecondPromptMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectCertificateSecondPromptMode.AfterGroupNumber && configuration.DigitalCertificateAnswer && !configuration.DigitalCertificateAnswerYes)
                {
                    SendMessage(process, "n");
                }
            }

            // An empty username or password is skipped, so no bare Enter is sent for it.
            if (!string.IsNullOrEmpty(configuration.UserName))
            {
                SendMessage(process, configuration.UserName);
            }

            if (!string.IsNullOrEmpty(configuration.Password))
            {
                SendMessage(process, configuration.Password);
            }

            if (configuration.SendPin && configuration.SendPinMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSendPinMode.CredentialsWindow)
            {
                SendMessage(process, configuration.Pin);
                Kernel.UIService.Sleep(configuration.AfterPinWaitTime * 1_000);
            }
        }

        /// <summary>
        /// Returns null when configuration is null or neither application name resolves to a usable
        /// path, using the same newer-then-older lookup as Open and Close.
        /// </summary>
        public static Process StartProcess(CiscoAnyConnectVPNConfiguration configuration)
        {
            if (configuration == null)
            {
                return null;
            }

            ProcessArgumentBuilder arg = new ProcessArgumentBuilder(string.Empty);

            arg.AddValue("connect");

            arg.AddValue(ProcessArgumentBuilder.QuoteString(configuration.Host));

            string appName = APPLICATION_NAME_V2;
            string appPath = Kernel.InstallationPathService.GetFullPathForApplication(appName);
            if (string.IsNullOrEmpty(appPath) || appPath.Trim().Length == 0 || appPath.Contains(".Trash"))
            {
                appName = APPLICATION_NAME;
                appPath = Kernel.InstallationPathService.GetFullPathForApplication(appName);
                if (string.IsNullOrEmpty(appPath) || appPath.Trim().Length == 0 || appPath.Contains(".Trash"))
                {
                    Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, APPLICATION_NAME_V2));
                    return null;
                }
            }
        
            // With UseShellExecute, Process.Start can return null when no new process is started,
            // and the senders treat that as nothing to type into.
            return Process.Start(new ProcessStartInfo(appPath, arg.ToString()) { WindowStyle = ProcessWindowStyle.Normal, UseShellExecute = true });
        }

        public static void SendSecondPasswordGetSMSCode(CiscoAnyConnectVPNConfiguration configuration, Process process)
        {
            if (configuration == null || process == null)
            {
                return;
            }

            // The device number is appended only when positive: device 1 sends sms1, and device 0
            // sends sms.
            string deviceNumber = configuration.SecondPasswordDeviceNumber > 0 ? configuration.SecondPasswordDeviceNumber.ToString() : string.Empty;

            SendMessage(process, "sms" + deviceNumber);
        }

        /// <summary>
        /// Refresh is called first so HasExited reflects the current state; any exception is logged
        /// silently and counted as exited, so callers stop sending.
        /// </summary>
        public static bool HasExited(Process process)
        {
            if (process == null)
            {
                return true;
            }

            try
            {
                process.Refresh();
                return process.HasExited;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return true;
            }
        }
    }
}
