/*
 * Decides whether a session's configured events may run, and runs them around each stage of a
 * connection's life: before connecting, on init, after connecting, before disconnecting and after
 * disconnecting. Every public ExecuteOn method first asks CannotExecuteCommands whether options,
 * policy or the data source's risky-event setting block all events, and only then hands the
 * stage's event to the private Execute switch. After connecting, a typing macro is sent later by a
 * MacroExecutionTimer, whose Elapsed handler reads the connection back from the timer. Script
 * events that use $RDM get a PowerShellEventProxy for that variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Utils;
using Daldevel.Utils;
using Timer = System.Timers.Timer;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class EventManager
    {
        public static RiskyEvents RiskyEvents(ConnectionEngine engine = null)
        {
            // A missing engine falls back to the current data source engine, as
            // CannotExecuteCommands and Execute also do.
            if (engine is null)
            {
                engine = EngineCurrencyManager.DataSourceEngine;
            }

            // None on the data source means no restriction and maps to Allow; Global defers to the
            // root connection's own setting; any other value is returned as it is.
            if (engine.DataSourceSettings.RiskyEvents == RemoteDesktopManager.RiskyEvents.None)
            {
                return RemoteDesktopManager.RiskyEvents.Allow;
            }

            if (engine.DataSourceSettings.RiskyEvents == RemoteDesktopManager.RiskyEvents.Global)
            {
                return engine.RootConnection.RiskyEvents;
            }

            return engine.DataSourceSettings.RiskyEvents;
        }

        public static void CheckEventSecurityWarning(Connection connection)
        {
            // Only Prompt mode asks the user; under every other setting this method returns
            // without a dialog.
            if (RiskyEvents() == RemoteDesktopManager.RiskyEvents.Prompt)
            {
                List<EventHash> configHash = OptionManager.OptionExtension.EventHash.ToList();
                // The fingerprint is a hash of the connection's serialized events, so any change
                // to them yields a new hash and a new prompt.
                string binHash = UnsafeEncryptionManager.CreateHash(SerializationManager.SaveObjectToString(connection.Events));

                foreach (EventHash fromConfig in configHash)
                {
                    // The stored list holds at most one entry per connection that this loop acts
                    // on, since it stops at the first ID match.
                    if (fromConfig.ConnectionGuid == connection.ID)
                    {
                        // A stale hash means the events changed since the user agreed; the entry
                        // is dropped and saved, then the prompt below is shown again.
                        if (binHash != fromConfig.Hash)
                        {
                            configHash.Remove(fromConfig);
                            OptionManager.OptionExtension.EventHash = configHash.ToArray();
                            // Breaking right after Remove ends the enumeration, so the modified
                            // list is never iterated further.
                            break;
                        }

                        // A matching hash means the user already chose to remember these exact
                        // events, so no prompt is shown.
                        return;
                    }
                }

                DialogResult res = UIService.ShowYesNoCancelMessage(
                    ImageResources.GetSectionImage(SvgNames.Warning, ImageEffect.None), 
                    MsgResources.EntryContainsCommandLineScriptEventDoYouWantToContinue, 
                    UIResources.butContinueAndRemember, 
                    UIResources.butContinue, 
                    UIResources.lblCancel);
                
                // Yes is the continue-and-remember choice: the current hash is stored so the same
                // events pass silently next time; No continues without storing anything.
                if (res == DialogResult.Yes)
                {
                    EventHash value = new() {ConnectionGuid = connection.ID, Hash = binHash};
                    configHash.Add(value);
                    OptionManager.OptionExtension.EventHash = configHash.ToArray();
                }

                if (res == DialogResult.Cancel)
                {
                    // Cancelling aborts the connection through an exception rather than a return
                    // value, so callers must catch it.
                    throw new UserCancelConnectionException();
                }
            }
        }

        public static bool ContainsRiskyEvent(Connection connection)
        {
            // Each of the four stage event types is checked with IsRiskyEvent; the first risky one
            // found returns true.
            if (IsRiskyEvent(connection.Events.AfterConnectionEvent))
            {
                return true;
            }

            if (IsRiskyEvent(connection.Events.AfterDisconnectionEvent))
            {
                return true;
            }

            if (IsRiskyEvent(connection.Events.BeforeConnectionEvent))
            {
                return true;
            }

            if (IsRiskyEvent(connection.Events.BeforeDisconnectionEvent))
            {
                return true;
            }

            return false;
        }

        public static bool ExecuteOnAfterConnect(Connection connection, ConnectionEngine engine)
        {
            // Unlike the other stages, the caller's engine is passed on here and to Execute, so
            // its data source settings decide.
            if (CannotExecuteCommands(engine))
            {
                LogIgnoredSessionsEvents();
                // Blocked events still count as success, so the connection goes ahead without
                // them.
                return true;
            }

            if (connection == null)
            {
                return false;
            }


            // The Execute result is ignored here; this stage reports true for any non-null
            // connection.
            Execute(connection.Events.GetAfterConnectEvent(), connection, null, engine);

            if (!connection.Events.AfterConnectionTypingMacroEnabled)
            {
                return true;
            }

            // The macro is only scheduled here; ExecuteTimer_Elapsed sends it after the delay set
            // in ExecuteTypingMacro.
            ExecuteTypingMacro(connection, engine);

            return true;
        }

        public static bool ExecuteOnAfterDisconnect(Connection connection)
        {
            if (CannotExecuteCommands())
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            ConnectionEventInfo info = connection.Events.GetAfterDisconnectEvent();

            // Automatic check-in runs before the disconnect event and uses the engine's copy of
            // the connection, looked up by ID.
            ActionService.CheckInAutomatically(EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID));

            bool result = Execute(info, connection);

            if (!ArrayUtils.IsNullOrEmpty(connection.Events.AfterDisconnectionPortKnocks))
            {
                // Knocks are sent in ascending SortPriority order, each as a port and socket
                // protocol pair.
                PortKnockManager.Knock(new PortKnockManager.KnockInfo(connection.Host, connection.Events.AfterDisconnectionPortKnocks.OrderBy(x => x.SortPriority).Select(x => (x.Port, x.ToSocketProtocolType())).ToArray()));
            }

            return result;
        }

        public static bool ExecuteOnBeforeConnect(Connection connection, OpenSessionComment prompt)
        {
            if (CannotExecuteCommands())
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            // The event runs before any power-on step; its result is returned only if Wake-on-LAN
            // and the port check succeed.
            bool result = Execute(connection.Events.GetBeforeConnectEvent(), connection, prompt);

            switch (connection.Events.BeforeConnectionPowerOnMode)
            {
                case BeforeConnectionPowerOnMode.None:
                    break;
                case BeforeConnectionPowerOnMode.WakeOnLan:
                {
                    if (!PingManager.WakeUp(connection))
                    {
                        UIService.ShowErrorMessage(MsgResources.WakeOnLANFailedPleaseVerifyYourSettings);
                        return false;
                    }
                    
                    // A HostPort below 1, such as 0 for unset, falls back to the default port of
                    // the connection's type.
                    int port = connection.HostPort < 1 ? ConnectionTypeManager.GetDefaultPort(connection) : connection.HostPort;

                    bool portScanResult = false;
                    
                    UIService.ShowWaitProgress(string.Format(MsgResources.TryingToReachHostOnPortX, port), () =>
                    {
                        var retryCount = 0;
                        // The check is tried up to RetryCount + 1 times: with a retry count of 2,
                        // attempts 1, 2 and 3 run unless one succeeds first.
                        while (!portScanResult && retryCount <= connection.Events.BeforeConnectionWOLRetryCount)
                        {
                            retryCount++;
                            portScanResult = PingManager.ExecutePortScan(connection.Host, port, connection.Events.BeforeConnectionWOLPortScanTimeout);
                        }
                    }, null);

                    if (!portScanResult)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.TheHostIsUnreachableOnPortX, port));
                        // An unreachable host blocks the connection even when the before-connect
                        // event itself succeeded.
                        return false;
                    }

                    break;
                }
            }
            
            if (!ArrayUtils.IsNullOrEmpty(connection.Events.BeforeConnectionPortKnocks))
            {
                // The interval setting is in seconds and is multiplied to milliseconds: 2 becomes
                // 2000.
                PortKnockManager.Knock(new PortKnockInfo()
                {
                    Host = connection.Host,
                    Knocks = connection.Events.BeforeConnectionPortKnocks,
                    VerboseLevel = connection.Events.BeforeConnectionPortKnockVerboseLevel,
                    Interval = connection.Events.BeforeConnectionPortKnockInterval * 1000,
                    Protocol = connection.Events.BeforeConnectionPortKnockProtocol
                });
            }

            return result;
        }

        public static bool ExecuteOnBeforeDisconnect(Connection connection)
        {
            // Here the null check comes first, so a null connection gives false even when events
            // are disabled.
            if (connection == null)
            {
                return false;
            }

            if (CannotExecuteCommands())
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            return Execute(connection.Events.GetBeforeDisconnectEvent(), connection);
        }

        public static bool ExecuteOnConnectionInit(Connection connection)
        {
            if (CannotExecuteCommands())
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            // With the late flag set, init succeeds without prompting here; otherwise the result
            // of the prompt decides whether connecting continues.
            return connection.Events.BeforeConnectionPromptMessageLate || PromptBeforeConnectionMessage(connection);
        }

        public static void ExecuteTypingMacro(Connection connection, ConnectionEngine engine)
        {
            // With no macro mode and no macro text there is nothing to type.
            if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.None &&
                string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacro))
            {
                return;
            }

            // Script mode needs the ID of the macro entry to run; without it nothing is scheduled.
            if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.Script &&
                string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacroID))
            {
                return;
            }
            

            var timer = new MacroExecutionTimer(connection);
            timer.Elapsed += ExecuteTimer_Elapsed;
            // The delay setting is in seconds; 500 ms is added for every type except the web
            // browser. Examples: 3 gives 3500 ms, 0 gives 500 ms for other types and 100 ms for a
            // web browser.
            double initialDelay = connection.Events.AfterConnectionTypingMacroInitialDelay * 1000;
            if (connection.ConnectionType != ConnectionType.WebBrowser)
            {
                initialDelay += 500;
            }
            // A zero interval is replaced with 100 ms because the timer rejects an interval of
            // zero.
            timer.Interval = initialDelay != 0 ? initialDelay : 100;
            timer.Start();
        }


        public static EventMessagePromptMode GetBeforeConnectionEventMessagePromptMode(Connection connection)
        {
            if (connection == null)
            {
                return EventMessagePromptMode.Default;
            }

            // Only an explicit Mandatory or NoPrompt on the entry overrides the global option;
            // every other value falls back to it.
            switch (connection.Events.BeforeConnectionMessagePromptMode)
            {
                case EventMessagePromptMode.Mandatory:
                    return EventMessagePromptMode.Mandatory;
                case EventMessagePromptMode.NoPrompt:
                    return EventMessagePromptMode.NoPrompt;

                default:
                    return OptionManager.Options.BeforeConnectionEventMessagePromptMode;
            }
        }

        public static bool IsRiskyEvent(ConnectionEventType eventType)
        {
            // Only the event types that launch a program or run a script count as risky; messages,
            // clipboard copies and macro entries do not.
            if (eventType == ConnectionEventType.OpenApp || eventType == ConnectionEventType.OpenScript || eventType == ConnectionEventType.EmbeddedPowerShellScript)
            {
                return true;
            }

            return false;
        }

        public static bool PromptBeforeConnectionMessage(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Sensitive values and passwords are resolved first, when the data source requires it,
            // so the dialogs below read resolved events.
            if (DataSourceManager.CurrentUIDataSource.MustResolveSensitiveProperties)
            {
                ActionManager.ResolveSensitivesAndPasswords(connection);
            }


            ConnectionEvents events = connection.Events;
            EventMessagePromptMode mode = GetBeforeConnectionEventMessagePromptMode(connection);

            switch (mode)
            {
                case EventMessagePromptMode.Mandatory:

                    // Under Mandatory, only a PromptMessage event shows the variable dialog; any
                    // other event type passes straight through.
                    if (connection.Events.BeforeConnectionEvent == ConnectionEventType.PromptMessage)
                    {
                        IBeforeConnectionPromptResult res = UIService.PromptBeforeConnectionMessageWithVariable(events, EventMessagePromptMode.Mandatory);

                        if (res.Canceled)
                        {
                            return false;
                        }

                        // The entered value is stored on the events as a pair whose flag is true,
                        // for later steps of the connection to read.
                        connection.Events.BeforeConnectionPromptVariable = (true, res.Variable);
                    }
                    return true;

                case EventMessagePromptMode.NoPrompt:
                    // A message with no pass code is shown once and always lets the connection
                    // continue.
                    if (!string.IsNullOrEmpty(events.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(events.BeforeConnectionPassCode))
                    {
                        UIService.ShowMessage(events.BeforeConnectionPromptMessage);
                        return true;
                    }

                    if (string.IsNullOrEmpty(events.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(events.BeforeConnectionPassCode))
                    {
                        return true;
                    }
                    // A pass code is present here, so the dialog's answer decides whether
                    // connecting continues.
                    return UIService.PromptBeforeConnectionMessage(events);
                default:
                    // Any other mode, including Default returned from the global option, continues
                    // without a prompt.
                    return true;
            }
        }

        private static bool CannotExecuteCommands(ConnectionEngine engine = null)
        {
            // The user option and the policy each block all events, before any engine setting is
            // read.
            if (OptionManager.Options.DisableAllEvents || PolicyManager.Policy.ForceDisableAllSessionEvents)
            {
                return true;
            }

            if (engine is null)
            {
                engine = EngineCurrencyManager.DataSourceEngine;
            }

            DataSourceSettings cfg = engine.DataSourceSettings;

            // DisableAll on the data source blocks events, as does Global when a root connection
            // exists and its own setting is DisableAll.
            if (cfg.RiskyEvents == RemoteDesktopManager.RiskyEvents.DisableAll || cfg.RiskyEvents == RemoteDesktopManager.RiskyEvents.Global && engine.HasRootConnection && engine.RootConnection.RiskyEvents == RemoteDesktopManager.RiskyEvents.DisableAll)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Execute an event
        /// </summary>
        /// <param name="info">event to execute</param>
        /// <param name="connection">session</param>
        /// <param name="prompt"></param>
        /// <param name="engine"></param>
        /// <returns>false if the event could not be executed</returns>
        private static bool Execute(ConnectionEventInfo info, Connection connection, OpenSessionComment prompt = null, ConnectionEngine engine = null)
        {
            if (info == null)
            {
                // A missing event is the only case reported as false before the switch; most event
                // types below report true whatever their outcome.
                return false;
            }

            if (engine is null)
            {
                engine = EngineCurrencyManager.DataSourceEngine;
            }

            switch (info.EventType)
            {
                case ConnectionEventType.Default:
                    return true;

                case ConnectionEventType.EmbeddedPowerShellScript:
                    string script = info.EmbeddedPowerShellScript;

                    // Only scripts referring to $RDM run in-process, with the proxy bound to that
                    // variable; other scripts run as a separate command line.
                    if (script.Contains("$RDM"))
                    {
                        using PowerShell PowerShellInstance = PowerShell.Create();
                        var sessionProxy = new PowerShellEventProxy(connection, prompt);
                        PowerShellInstance.Runspace.SessionStateProxy.SetVariable("RDM", sessionProxy);
                        PowerShellInstance.AddScript(script);
                        PowerShellInstance.Invoke();
                        // Each error record is shown in its own message; invoke errors do not
                        // change the returned result.
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord err in PowerShellInstance.Streams.Error)
                            {
                                UIService.ShowErrorMessage("PowerShell: \n" + err, null, false);
                            }
                        }
                    }
                    else
                    {
                        // The script is one single-quoted word of the shell's command line, so
                        // each of its own single quotes closes the quoting, is escaped and reopens it.
                        BusinessHelper.RunCommandLine("pwsh -c '" + script.Replace("'", "'\\''") + "'", info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, info.RunAsAdmin, true, info.Pause, info.WaitBeforeStart);
                    }

                    return true;

                case ConnectionEventType.OpenApp:
                    BusinessHelper.RunCommandLine(info.CommandLine, info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, info.RunAsAdmin, true, info.Pause, info.WaitBeforeStart);
                    return true;

                case ConnectionEventType.OpenScript:
                    BusinessHelper.RunCommandLine(info.ScriptFileName, info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, info.RunAsAdmin, true, info.Pause, info.WaitBeforeStart);
                    return true;

                case ConnectionEventType.PromptMessage:
                    if (!string.IsNullOrEmpty(info.PromptMessage))
                    {
                        UIService.ShowMessage(info.PromptMessage);
                    }

                    return true;

                case ConnectionEventType.ExecuteMacro:

                    // The macro is another entry found by ID; if it no longer exists, the event is
                    // skipped and still counts as success.
                    Connection scriptConnection = engine.FindConnection(info.MacroScriptConnectionID);

                    if (scriptConnection == null)
                    {
                        return true;
                    }

                    // Execution is allowed by the role's execute right or, failing that, by
                    // granted temporary access; otherwise the user is told and false is returned.
                    if (!engine.Role.CanExecute(scriptConnection) && TemporaryAccessManager.ValidateTemporaryAccess(scriptConnection, SecurityRoleRight.Execute, false, true, false, engine) != TemporaryAccessResult.Granted)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.UnableToExecuteMacroXYouDoNotHaveTheRequiredRights, scriptConnection.GetNameFormatted()), null, false);
                        return false;
                    }

                    ActionService.ExecuteMacroScriptTool(connection, scriptConnection, ExecuteMacroScriptMode.ClipboardAnyWay, false, false);

                    return true;

                case ConnectionEventType.Copy:
                    // Variables in the clipboard text are expanded before copying.
                    ClipboardManager.Copy(VariableManager.ExpandVariables(info.CopyToClipboard));
                    return true;

                default:
                    return true;
            }
        }

        private static void ExecuteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Timer timer = sender as Timer;
            // The timer is stopped before anything else, so the macro is sent once rather than on
            // every interval.
            timer.Stop();

            // Only MacroExecutionTimer carries the connection needed below; any other timer is
            // ignored.
            if (!(timer is MacroExecutionTimer macroTimer))
            {
                return;
            }

            switch (macroTimer.Connection.Events.AfterConnectionMode)
            {
                case AfterConnectionMacroMode.None:
                    if (!OptionManager.Options.DisableExecuteTypingMacroBalloon)
                    {
                        string message = string.Format(MsgResources.ExecutingMacroForX, macroTimer.Connection.GetNameFormatted());
                        TrayNotifierManager.ShowStatusToolTip(ApplicationManager.ApplicationName, message, ImageResources.RibbonExecuteMacroLarge, false);
                    }
                    // The password variable is sent only if both the connection and the data
                    // source context allow it.
                    SendKeyManager.Send(macroTimer.Connection.Events.AfterConnectionTypingMacro, macroTimer.Connection.Events.AfterConnectionTypingMacroDelayValue, macroTimer.Connection.Events.AfterConnectionTypingMacroCommandDelayValue, macroTimer.Connection, macroTimer.Connection.AllowPasswordVariable && ConnectionManager.DataSource.Context.AllowSendKeyPassword);
                    break;

                case AfterConnectionMacroMode.Script:
                    // The macro entry is found on the current data source engine by the stored ID.
                    var macro = EngineCurrencyManager.DataSourceEngine.FindConnection(macroTimer.Connection.Events.AfterConnectionTypingMacroID);
                    ActionService.ExecuteTypingMacro(macro, ExecuteMacroScriptMode.ClipboardAnyWay, EngineCurrencyManager.DataSourceEngine);
                    break;
            }
        }

        private static void LogIgnoredSessionsEvents()
        {
            LogManager.LogDebug("Ignored session's events");
        }

        /// <summary>
        /// A timer subclass that holds the connection, because the Elapsed handler receives only
        /// the timer as sender.
        /// </summary>
        private class MacroExecutionTimer : Timer
        {
            private readonly Connection connection;

            public MacroExecutionTimer(Connection connection) : base()
            {
                this.connection = connection;
            }

            public Connection Connection => connection;
        }
    }

    /// <summary>
    /// Set as the $RDM variable for embedded PowerShell scripts; a script can read the session and
    /// the open-session comment and set Cancel.
    /// </summary>
    public class PowerShellEventProxy
    {
        public PowerShellEventProxy(ISession connection, OpenSessionComment prompt) : base()
        {
            this.Connection = connection;
            this.Prompt = prompt;
        }
        public bool Cancel { get; set; }
        public ISession Connection { get; private set; }
        public OpenSessionComment Prompt { get; private set; }
    }
} 
