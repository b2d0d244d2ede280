/*
 * Connects and disconnects a Cisco VPN client on macOS by scripting its windows and by typing into
 * it. Open and Close look up the newer application name first and fall back to the older one, then
 * require assistive access before any UI scripting. Open builds one AppleScript that activates the
 * app, types the host, optionally clicks Connect Anyway, picks the group, fills username and
 * password and clicks OK. It then starts the client with a connect argument and sends keystrokes
 * through SendCredentials, SendSecondPassword and SendAfterCredentials, in that order. The Get and
 * Set accessors hold no state and only read or rewrite the parameters XML.
 */
using Client;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Foundation;
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace RemoteDesktopManager.AddOn
{
    public partial class CiscoAnyConnectVPNAddOn : BaseVPNAddOnOptional
    {
        /// <summary>
        /// Clicks Disconnect in window 1 of the running client. Returns false only when no
        /// application is found or assistive access is off; a script error is shown to the user and
        /// the method still returns true.
        /// </summary>
        public override bool Close(string vpnName, string parameters, Connection connection)
        {
            string appName = APPLICATION_NAME_V2;
            string appPath = Kernel.InstallationPathService.GetFullPathForApplication(appName);
            // A path counts as not found when it is empty, blank or contains .Trash, and then the
            // older application name is tried.
            if (string.IsNullOrEmpty(appPath) || appPath.Trim().Length == 0 || appPath.Contains(".Trash"))
            {
                appName = APPLICATION_NAME;
                appPath = Kernel.InstallationPathService.GetFullPathForApplication(appName);
                if (string.IsNullOrEmpty(appPath) || appPath.Trim().Length == 0 || appPath.Contains(".Trash"))
                {
                    Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheXApplicationMakeSureItSInstalled, APPLICATION_NAME_V2));
                    return false;
                }
            }

            // Clicking buttons through System Events needs assistive access, so nothing is
            // scripted when the check fails.
            if (!ApplicationManager.CheckAssistiveAccessEnabled())
            {
                return false;
            }

            StringBuilder script = new StringBuilder();
            // Returns without clicking when the client is not running, so the System Events block
            // is reached only while its process exists.
            script.AppendLine($"if application \"{appName}\" is not running then");
            script.AppendLine("	return");
            script.AppendLine("end if");
            script.AppendLine();
            script.AppendLine($@"tell application ""System Events""
	tell process ""{appName}""
		tell window 1
			click button ""Disconnect""
		end tell
	end tell
end tell");

            new NSAppleScript(script.ToString()).ExecuteAndReturnError(out NSDictionary errors);

            if (errors != null)
            {
                string niceMessage = errors.ValueForKey(FoundationConstants.NSAppleScriptErrorBriefMessage).ToString();
                Kernel.UIService.ShowErrorMessage(niceMessage);
            }

            return true;
        }

        /// <summary>
        /// Each accessor parses the parameters XML anew and reads one field; nothing is cached
        /// between calls.
        /// </summary>
        public override string GetDomain(string parameters, Connection connection)
        {
            return CiscoAnyConnectVPNConfiguration.FromXml(parameters).Domain;
        }

        public override string GetHost(string parameters, Connection connection)
        {
            return CiscoAnyConnectVPNConfiguration.FromXml(parameters).Host;
        }

        public override string GetPassword(string parameters, Connection connection)
        {
            return CiscoAnyConnectVPNConfiguration.FromXml(parameters).Password;
        }

        public override string GetUserName(string parameters, Connection connection)
        {
            return CiscoAnyConnectVPNConfiguration.FromXml(parameters).UserName;
        }

        /// <summary>
        /// Returns null when no application is found, assistive access is off, the parameters do
        /// not parse, or the SMS path gives up. Otherwise it returns a success result for the host,
        /// even when the script reported an error.
        /// </summary>
        public override VPNOpenResult Open(string parameters, string oneTimePassword, Connection connection)
        {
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

            if (!ApplicationManager.CheckAssistiveAccessEnabled())
            {
                return null;
            }

            CiscoAnyConnectVPNConfiguration configuration = CiscoAnyConnectVPNConfiguration.FromXml(parameters);
            if (configuration == null)
            {
                return null;
            }

            // The SMS mode skips the UI script and drives only the launched process, once the user
            // has typed the passcode.
            if (configuration.SecondPasswordMode == CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSecondPasswordMode.CustomPromptSMS)
            {
                return this.OpenSecondPasswordSMS(configuration);
            }

            StringBuilder script = new StringBuilder();
            // The script waits up to 5 seconds for the app to run and up to 5 more for the window
            // at HostWindowIndex, returning silently if that window never appears. It then types
            // the escaped host and Return and sets maxDelay to ConnectionTimeout for every later
            // window wait; for example, 30 allows up to 30 one-second ticks for each wait.
            script.AppendLine($@"tell application ""{appName}""
	activate
end tell

delay 1

set maxDelay to 5

set theDelay to 0
repeat until (application ""{appName}"" is running) or (theDelay ≥ maxDelay)
	delay 1
	set theDelay to theDelay + 1
end repeat

tell application ""System Events""
	set maxDelay to 5

	set theDelay to 0
	repeat until (window {configuration.HostWindowIndex} of process ""{appName}"" exists) or (theDelay ≥ maxDelay)
		delay 1
		set theDelay to theDelay + 1
	end repeat

	if (theDelay ≥ maxDelay) then
		return
	end if

	tell process ""{appName}""
		keystroke (""{configuration.Host.Escape()}"" as string)
		keystroke return
	end tell

	set maxDelay to {configuration.ConnectionTimeout}");

            // This block waits for window 2 to exist but clicks Connect Anyway in window
            // ConnectAnywayWindowIndex; a timeout returns from the whole script, so the
            // credentials are then not filled in.
            if (configuration.ConnectAnywayConfirmation)
            {
                script.AppendLine(@"
	delay 1

	set theDelay to 0
	repeat until (window 2 of process """ + appName + @""" exists) or (theDelay ≥ maxDelay)
		delay 1
		set theDelay to theDelay + 1
	end repeat

	if (theDelay ≥ maxDelay) then
		return
	end if

	tell process """ + appName + @"""
		tell button ""Connect Anyway"" of window " + configuration.ConnectAnywayWindowIndex + @"
			click
		end tell
	end tell");
            }

            // The tell process block opened here is closed by the last append, and every
            // credential step in between targets window CredentialsWindowIndex.
            script.AppendLine(@"
	delay 1

	set theDelay to 0
	repeat until (window " + configuration.CredentialsWindowIndex + @" of process """ + appName + @""" exists) or (theDelay ≥ maxDelay)
		delay 1
		set theDelay to theDelay + 1
	end repeat

	if (theDelay ≥ maxDelay) then
		return
	end if
			
	tell process """ + appName + @"""");

            // The group is picked by its visible name from the first pop-up menu; with no group,
            // the client's current choice stays.
            if (!string.IsNullOrEmpty(configuration.Group))
            {
                script.AppendLine(@"		tell pop up button 1 of window " + configuration.CredentialsWindowIndex + @"
			click
			delay 0.5
			pick menu item """ + configuration.Group.Escape() + @""" of menu 1
		end tell");
            }

            script.AppendLine(@"
		delay 1");

            // Text field 1 takes the username and field 2 the password; an empty value leaves its
            // field untouched. Values pass through Escape() because they sit inside an AppleScript
            // string literal.
            if (!string.IsNullOrEmpty(configuration.UserName))
            {
                script.AppendLine();
                script.AppendLine(@"		set value of text field 1 of window " + configuration.CredentialsWindowIndex + @" to """ + configuration.UserName.Escape() + @"""
		delay 1");
            }

            if (!string.IsNullOrEmpty(configuration.Password))
            {
                script.AppendLine();
                script.AppendLine(@"		set value of text field 2 of window " + configuration.CredentialsWindowIndex + @" to """ + configuration.Password.Escape() + @"""
		delay 1");
            }

            // Closes the process and System Events tell blocks; the appended fragments must stay
            // balanced or the script will not compile.
            script.AppendLine(@"
		tell button ""OK"" of window " + configuration.CredentialsWindowIndex + @" to click
	end tell
end tell");

            new NSAppleScript(script.ToString()).ExecuteAndReturnError(out NSDictionary errors);

            if (errors != null)
            {
                string niceMessage = errors.ValueForKey(FoundationConstants.NSAppleScriptErrorBriefMessage).ToString();
                Kernel.UIService.ShowErrorMessage(niceMessage);
            }

            // After the script, the client is also started with a connect argument. The senders
            // that follow do nothing when process is null, and their order matches the prompts:
            // credentials, second password, then the answers after authentication.
            Process process = CiscoAnyConnectVPNAddOn.StartProcess(configuration);

            CiscoAnyConnectVPNAddOn.SendCredentials(configuration, process);
            this.SendSecondPassword(configuration, process);
            CiscoAnyConnectVPNAddOn.SendAfterCredentials(configuration, process);

            return new VPNOpenResult(true, configuration.Host);
        }

        /// <summary>
        /// Each setter parses the XML, changes one field and returns the re-serialized XML; the
        /// caller must keep the returned string, since nothing is stored here.
        /// </summary>
        public override string SetDomain(string parameters, string domain, Connection connection)
        {
            var xmlBase = CiscoAnyConnectVPNConfiguration.FromXml(parameters);
            xmlBase.Domain = domain;
            return xmlBase.ToXml();
        }

        public override string SetHost(string parameters, string host, Connection connection)
        {
            var xmlBase = CiscoAnyConnectVPNConfiguration.FromXml(parameters);
            xmlBase.Host = host;
            return xmlBase.ToXml();
        }

        public override string SetPassword(string parameters, string password, Connection connection)
        {
            var xmlBase = CiscoAnyConnectVPNConfiguration.FromXml(parameters);
            xmlBase.Password = password;
            return xmlBase.ToXml();
        }

        public override string SetUserName(string parameters, string userName, Connection connection)
        {
            var xmlBase = CiscoAnyConnectVPNConfiguration.FromXml(parameters);
            xmlBase.UserName = userName;
            return xmlBase.ToXml();
        }

        /// <summary>
        /// Types the message, pumps UI events for about one second (10 steps of 100 ms), then sends
        /// Enter unless the process has exited meanwhile. The process is used only for exit checks,
        /// and keystrokes go through SendKeyManager. Exceptions are logged at debug level and
        /// swallowed, so one failed answer does not stop the sequence.
        /// </summary>
        private static void SendMessage(Process process, string message)
        {
            if (process == null || HasExited(process))
            {
                return;
            }

            try
            {
                SendKeyManager.Send(message);

                for (int i = 0; i < 10; i++)
                {
                    Kernel.UIService.Sleep(100);
                    ApplicationManager.DoEvents();
                }

                if (HasExited(process))
                {
                    return;
                }

                SendKeyManager.Send("{ENTER}");
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
        }

        /// <summary>
        /// Sends no text: after a one-second pause it sends Tab then Enter, checking for exit
        /// before and after the pause.
        /// </summary>
        private static void SendTab(Process process)
        {
            try
            {
                if (process == null || HasExited(process))
                {
                    return;
                }

                Kernel.UIService.Sleep(1_000);

                if (HasExited(process))
                {
                    return;
                }

                SendKeyManager.Send("{TAB}");
                SendKeyManager.Send("{ENTER}");
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
        }

        /// <summary>
        /// Asks for the passcode before launching anything, so a blank or cancelled entry returns
        /// null with no process started.
        /// </summary>
        private VPNOpenResult OpenSecondPasswordSMS(CiscoAnyConnectVPNConfiguration configuration)
        {
            string smsPasscode = Kernel.UIService.ShowCiscoAnyConnectVPNSecondPasswordCustomPrompt(configuration);
            if (string.IsNullOrWhiteSpace(smsPasscode))
            {
                return null;
            }

            Process process = StartProcess(configuration);

            // WaitPriorCredential is in seconds; for example, 3 gives a 3,000 ms pause before the
            // first keystroke.
            Kernel.UIService.Sleep(configuration.WaitPriorCredential * 1_000);

            if (process == null || HasExited(process))
            {
                return null;
            }

            SendCredentials(configuration, process);

            this.SendSecondPasswordSendSMSCode(process, smsPasscode);

            SendAfterCredentials(configuration, process);

            // WaitDelay is in seconds; zero or less skips the wait dialog.
            if (configuration.WaitDelay > 0)
            {
                VPNManager.ShowWaitVPN(configuration.WaitDelay * 1_000);
            }

            if (HasExited(process))
            {
                return new VPNOpenResult(true, configuration.Host);
            }

            return new VPNOpenResult(true, configuration.Host, process);
        }

        /// <summary>
        /// Answers the second-factor prompt and then waits. The device number is appended only when
        /// positive: Pushmode with device 2 sends push2, and with device 0 sends push. A mode not
        /// listed in the switch sends nothing but still gets the wait.
        /// </summary>
        private void SendSecondPassword(CiscoAnyConnectVPNConfiguration configuration, Process process)
        {
            if (configuration == null || process == null)
            {
                return;
            }

            if (configuration.SecondPasswordMode != CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSecondPasswordMode.None)
            {
                string deviceNumber = configuration.SecondPasswordDeviceNumber > 0 ? configuration.SecondPasswordDeviceNumber.ToString() : string.Empty;

                switch (configuration.SecondPasswordMode)
                {
                    case CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSecondPasswordMode.Pushmode:
                        SendMessage(process, "push" + deviceNumber);
                        break;
                    case CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSecondPasswordMode.PhoneCall:
                        SendMessage(process, "phone" + deviceNumber);
                        break;
                    case CiscoAnyConnectVPNConfiguration.CiscoAnyConnectSecondPasswordMode.CustomPrompt:
                        // CustomPrompt asks the user with a null configuration and types whatever
                        // is returned.
                        SendMessage(process, Kernel.UIService.ShowCiscoAnyConnectVPNSecondPasswordCustomPrompt(null));
                        break;
                }

                // AfterSecondPasswordWaitTime is in seconds and is waited in 100 ms steps while
                // pumping events: 3 gives 30 steps, and zero or less skips the wait.
                for (int i = 0; i < configuration.AfterSecondPasswordWaitTime * 10; i++)
                {
                    Thread.Sleep(100);
                    ApplicationManager.DoEvents();
                }
            }
        }

        private void SendSecondPasswordSendSMSCode(Process process, string smsPasscode)
        {
            if (process == null)
            {
                return;
            }

            SendMessage(process, smsPasscode);
        }
    }
}
