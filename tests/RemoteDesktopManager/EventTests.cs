/*
 * Drives EventManager directly and through ConnectionManager.OpenConnection. The tests check where
 * each kind of connection event runs, how pass codes and the risky-event policy decide whether a
 * session opens, and that approved events are remembered until they change. Wake-on-LAN, port
 * knocks and typing macros are checked against real loopback sockets, marker files and captured
 * console output. Every test inherits a fresh HOME, the current XML data source and console input
 * fed by Answer, so prompts are answered by lines queued before the call that reads them.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class EventTests : DataSourceFixture
    {
        /// <summary>
        /// Builds an unsaved entry whose only event is the given before-connection event, aimed at
        /// the loopback address.
        /// </summary>
        static Connection Entry(ConnectionEventInfo beforeConnect) => new Connection { Name = "srv", Host = "127.0.0.1", Events = { BeforeConnection = beforeConnect } };

        bool BeforeConnect(ConnectionEventInfo info) => EventManager.ExecuteOnBeforeConnect(Entry(info), null);

        [Fact]
        public void EachEventTypeRunsAtItsPoint()
        {
            // Each event appends a line to this marker, so the file's content shows both which
            // events ran and in what order.
            var marker = Path.Combine(home, "ran");
            var script = Path.Combine(home, "script.sh");
            File.WriteAllText(script, "echo script >> " + marker);
            // Waiting for chmod to exit makes sure the script is executable before the
            // after-disconnect event starts it.
            Process.Start("chmod", "+x " + script).WaitForExit();

            Assert.True(BeforeConnect(new ConnectionEventInfo { EventType = ConnectionEventType.OpenApp, CommandLine = "echo app >> " + marker, WaitForExit = true }));
            Assert.True(EventManager.ExecuteOnAfterDisconnect(new Connection { Events = { AfterDisconnection = new ConnectionEventInfo { EventType = ConnectionEventType.OpenScript, ScriptFileName = script, WaitForExit = true } } }));
            // WaitForExit on both events means each shell has finished writing before the file is
            // read, so the expected order is the app line, then the script line.
            Assert.Equal("app\nscript\n", File.ReadAllText(marker));

            Assert.True(EventManager.ExecuteOnBeforeDisconnect(new Connection { Events = { BeforeDisconnection = new ConnectionEventInfo { EventType = ConnectionEventType.PromptMessage, PromptMessage = "Closing now" } } }));
            // The console answers dialogs, so the prompt message is looked for in the captured
            // output with the "== " in front of it.
            Assert.Contains("== Closing now", output.ToString());

            Assert.True(BeforeConnect(new ConnectionEventInfo { EventType = ConnectionEventType.Copy, CopyToClipboard = "copied" }));
            Assert.Equal("copied", ClipboardManager.GetText());

            // The script sets Cancel, yet the test expects true; at this point the home folder's
            // pwsh has not yet been put first on PATH.
            Assert.True(BeforeConnect(new ConnectionEventInfo { EventType = ConnectionEventType.EmbeddedPowerShellScript, EmbeddedPowerShellScript = "$RDM.Cancel = $true" }));

            // This pwsh writes its second argument into the marker without a newline, so the
            // marker then holds exactly the script text passed on the command line.
            File.WriteAllText(Path.Combine(home, "pwsh"), "#!/bin/sh\nprintf '%s' \"$2\" > " + marker);
            Process.Start("chmod", "+x " + Path.Combine(home, "pwsh")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", home + ":" + path);
            // The apostrophe and the newline check that the script reaches pwsh unchanged, quoting
            // included.
            const string pwshScript = "# it's a note\nWrite-Host \"done\"";
            Assert.True(BeforeConnect(new ConnectionEventInfo { EventType = ConnectionEventType.EmbeddedPowerShellScript, EmbeddedPowerShellScript = pwshScript, WaitForExit = true }));
            // PATH is restored before the assertion so a failure cannot leave the home folder on
            // the process's PATH.
            Environment.SetEnvironmentVariable("PATH", path);
            Assert.Equal(pwshScript, File.ReadAllText(marker));
        }

        [Fact]
        public void AMacroEventNeedsTheExecuteRightOrATemporaryAccess()
        {
            // The macro entry must be saved, because the event refers to it only by ID in string
            // form.
            var macro = Save(new Connection { Name = "macro", Events = { AfterConnectionTypingMacro = "whoami{ENTER}" } })[0];
            var info = new ConnectionEventInfo { EventType = ConnectionEventType.ExecuteMacro, MacroScriptConnectionID = macro.ID.ToString() };

            // The fixture grants edit but no execute right, so the macro is refused and the
            // refusal is written to the console.
            Assert.False(BeforeConnect(info));
            Assert.Contains("Unable to execute the macro macro", output.ToString());

            // A temporary Execute access on just this entry, valid for five minutes, is enough for
            // the same event to succeed; {ENTER} in the macro is expected as key code 36.
            dataSource.Context.TemporaryAccesses.Add(new TemporaryAccess { ConnectionID = macro.ID, Right = SecurityRoleRight.Execute, Until = DateTime.Now.AddMinutes(5) });
            Assert.True(BeforeConnect(info));
            Assert.Contains("\tkeystroke \"whoami\"\n\tkey code 36\n", output.ToString());
        }

        [Fact]
        public void ThePassCodeDecidesWhetherTheSessionOpens()
        {
            // NoPrompt is set with a pass code and a prompt message, so the pass code alone
            // decides the result.
            var entry = new Connection { Events = { BeforeConnectionMessagePromptMode = EventMessagePromptMode.NoPrompt, BeforeConnectionPassCode = "1234", BeforeConnection = { PromptMessage = "Production!" } } };

            // Each answer queues two lines: the pass code, then a second line that the test uses
            // in every pass-code case.
            Answer("1234\n1\n");
            Assert.True(EventManager.ExecuteOnConnectionInit(entry));
            Answer("0000\n1\n");
            Assert.False(EventManager.ExecuteOnConnectionInit(entry));
            // With the prompt set as late, the same entry passes ExecuteOnConnectionInit without
            // new answers, even though the last pass code given was wrong.
            entry.Events.BeforeConnectionPromptMessageLate = true;
            Assert.True(EventManager.ExecuteOnConnectionInit(entry));
        }

        [Fact]
        public void OpeningStopsAtAWrongPassCodeOrACancelledRiskyEvent()
        {
            var guarded = new Connection { Events = { BeforeConnectionMessagePromptMode = EventMessagePromptMode.NoPrompt, BeforeConnectionPassCode = "1234", BeforeConnection = { PromptMessage = "Production!" } } };
            Answer("0000\n1\n");
            // A wrong pass code stops OpenConnection before the session is counted as opened.
            ConnectionManager.OpenConnection(guarded, new OpenConnectionParameter());
            Assert.False(OpenedConnectionManager.IsOpened(guarded));

            dataSource.Settings.RiskyEvents = RiskyEvents.Prompt;
            var risky = Entry(new ConnectionEventInfo { EventType = ConnectionEventType.OpenApp, CommandLine = "true" });
            // Option 3 is the menu's Cancel, as the output check below confirms; choosing it under
            // the Prompt policy leaves the risky entry closed.
            Answer("3\n");
            ConnectionManager.OpenConnection(risky, new OpenConnectionParameter());
            Assert.Contains("3) Cancel", output.ToString());
            Assert.False(OpenedConnectionManager.IsOpened(risky));
        }

        [Fact]
        public void TheRiskyEventPolicyDecidesWhetherEventsRun()
        {
            var marker = Path.Combine(home, "ran");
            var info = new ConnectionEventInfo { EventType = ConnectionEventType.OpenApp, CommandLine = "echo x >> " + marker, WaitForExit = true };
            // Counts the lines in the marker, one per run of the event, and zero while the file
            // does not exist.
            int Runs() => File.Exists(marker) ? File.ReadAllLines(marker).Length : 0;

            Assert.Equal(RiskyEvents.Allow, EventManager.RiskyEvents());
            // Global defers to the root connection's setting; with no root setting yet, the event
            // still runs once.
            dataSource.Settings.RiskyEvents = RiskyEvents.Global;
            BeforeConnect(info);
            Assert.Equal(1, Runs());

            // With Global in the data source settings, the root connection's DisableAll becomes
            // the effective policy, as RiskyEvents() shows.
            dataSource.RootConnection = new Connection { RiskyEvents = RiskyEvents.DisableAll };
            Assert.Equal(RiskyEvents.DisableAll, EventManager.RiskyEvents());
            BeforeConnect(info);
            dataSource.Settings.RiskyEvents = RiskyEvents.DisableAll;
            BeforeConnect(info);
            Assert.Equal(1, Runs());

            // Even with the data source set to Allow, either the user option DisableAllEvents or
            // the policy ForceDisableAllSessionEvents blocks the event; each is reset right away
            // so only one applies at a time.
            dataSource.Settings.RiskyEvents = RiskyEvents.Allow;
            OptionManager.Options.DisableAllEvents = true;
            BeforeConnect(info);
            OptionManager.Options.DisableAllEvents = false;
            PolicyManager.Policy.ForceDisableAllSessionEvents = true;
            BeforeConnect(info);
            PolicyManager.Policy.ForceDisableAllSessionEvents = false;
            Assert.Equal(1, Runs());
            // An OpenApp event counts as risky, which is why the policies above had a say over it.
            Assert.True(EventManager.ContainsRiskyEvent(Entry(info)));
        }

        [Fact]
        public void ApprovedEventsAreRememberedUntilTheyChange()
        {
            dataSource.Settings.RiskyEvents = RiskyEvents.Prompt;
            var entry = Entry(new ConnectionEventInfo { EventType = ConnectionEventType.OpenApp, CommandLine = "true" });

            // Answer 1 approves the event, and the approval must be stored, because LoadOptions
            // reloads the options before the next check.
            Answer("1\n");
            EventManager.CheckEventSecurityWarning(entry);
            OptionManager.LoadOptions();
            // This 3 would cancel, but the approved event raises no question, so the line stays
            // unread for the next check.
            Answer("3\n");
            EventManager.CheckEventSecurityWarning(entry);

            // Changing the command line makes the approval stale; the leftover 3 then cancels,
            // which throws UserCancelConnectionException and leaves no stored event hash.
            entry.Events.BeforeConnection.CommandLine = "false";
            Assert.Throws<UserCancelConnectionException>(() => EventManager.CheckEventSecurityWarning(entry));
            Assert.Empty(OptionManager.OptionExtension.EventHash);
        }

        [Fact]
        public void WakeOnLanReachesTheHostThenItsPortIsScanned()
        {
            // Port 0 lets the system pick free ports for both listeners, and the chosen ports are
            // then read back into the options and the entry.
            using var wakeListener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            // Setting the broadcast address to loopback sends the wake packet to this listener
            // rather than onto the network.
            OptionManager.Options.WakeOnLanBroadcastAddress = "127.0.0.1";
            OptionManager.Options.WakeOnLanPort = ((IPEndPoint)wakeListener.Client.LocalEndPoint).Port;
            var entry = Entry(new ConnectionEventInfo());
            entry.MetaInformation.MAC = "02:fc:00:00:00:05";
            entry.HostPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            entry.Events.BeforeConnectionPowerOnMode = BeforeConnectionPowerOnMode.WakeOnLan;

            Assert.True(EventManager.ExecuteOnBeforeConnect(entry, null));
            IPEndPoint from = null;
            var packet = wakeListener.Receive(ref from);
            // 102 bytes is six 0xFF bytes followed by the 6-byte MAC sixteen times; only the first
            // 12 bytes are compared: the 0xFF run, then the MAC from the entry.
            Assert.Equal(102, packet.Length);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0xFC, 0, 0, 0, 5 }, packet.Take(12).ToArray());

            // Once the TCP listener stops, the port scan after waking fails, so the before-connect
            // step returns false and names the port.
            tcpListener.Stop();
            Assert.False(EventManager.ExecuteOnBeforeConnect(entry, null));
            Assert.Contains("The host is unreachable on port " + entry.HostPort, output.ToString());
        }

        [Fact]
        public void KnocksReachThePortsInOrder()
        {
            var listeners = Enumerable.Range(0, 3).Select(_ => new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))).ToArray();
            int Port(int i) => ((IPEndPoint)listeners[i].Client.LocalEndPoint).Port;
            var seen = new List<int>();
            // Each task blocks until its own socket gets a datagram, then records the socket's
            // index; the lock keeps concurrent adds to the shared list from clashing.
            var receivers = listeners.Select((l, i) => Task.Run(() => { IPEndPoint from = null; l.Receive(ref from); lock (seen) seen.Add(i); })).ToArray();
            var entry = Entry(new ConnectionEventInfo());
            entry.Events.BeforeConnectionPortKnockProtocol = ProtocolType.Udp;
            entry.Events.BeforeConnectionPortKnockInterval = 1;
            // Before connecting, the knocks go to socket 2 and then socket 0, using the entry's
            // UDP knock protocol; the after-disconnect knock to socket 1 names UDP on its own
            // knock.
            entry.Events.BeforeConnectionPortKnocks = [new PortKnock { Port = Port(2) }, new PortKnock { Port = Port(0) }];
            entry.Events.AfterDisconnectionPortKnocks = [new PortKnock { Port = Port(1), Protocol = ProtocolType.Udp }];

            EventManager.ExecuteOnBeforeConnect(entry, null);
            // Only receivers 0 and 2 are awaited here, with a 5-second limit, so socket 1 must
            // stay silent until the disconnect.
            Assert.True(Task.WaitAll(receivers.Take(1).Concat(receivers.Skip(2)).ToArray(), 5000));
            EventManager.ExecuteOnAfterDisconnect(entry);
            Assert.True(receivers[1].Wait(5000));

            // The recorded order 2, 0, 1 shows the knocks arrived in list order, before-connection
            // ones before the after-disconnection one.
            Assert.Equal(new[] { 2, 0, 1 }, seen);
            Array.ForEach(listeners, l => l.Dispose());
        }

        [Fact]
        public void TheTypingMacroIsTypedAfterItsDelay()
        {
            // The 0.3-second initial delay is shorter than the 1.5-second sleeps below, which
            // leaves time for the macro to be typed.
            var entry = new Connection { Name = "web", ConnectionType = ConnectionType.WebBrowser, Password = "s3cret", AllowPasswordVariable = true, Events = { AfterConnectionTypingMacroEnabled = true, AfterConnectionTypingMacro = "admin{TAB}$PASSWORD$", AfterConnectionTypingMacroInitialDelay = 0.3 } };

            Assert.True(EventManager.ExecuteOnAfterConnect(entry, EngineCurrencyManager.DataSourceEngine));
            // Nothing is typed when ExecuteOnAfterConnect returns, because the macro waits for its
            // delay.
            Assert.DoesNotContain("keystroke", output.ToString());
            Thread.Sleep(1500);

            Assert.Contains("[notice] Remote Desktop Manager: Executing the macro for web", output.ToString());
            // Without AllowSendKeyPassword the variable is typed literally; {TAB} is expected as
            // key code 48.
            Assert.Contains("\tkeystroke \"admin\"\n\tkey code 48\n\tkeystroke \"$PASSWORD$\"\n", output.ToString());

            // With this right granted, a second run types the entry's password in place of
            // $PASSWORD$.
            dataSource.Context.AllowSendKeyPassword = true;
            EventManager.ExecuteOnAfterConnect(entry, EngineCurrencyManager.DataSourceEngine);
            Thread.Sleep(1500);
            Assert.Contains("\tkeystroke \"s3cret\"\n", output.ToString());
        }
    }
}
