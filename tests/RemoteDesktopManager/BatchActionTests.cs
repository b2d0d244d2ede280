/*
 * Runs each batch action against entries saved through DataSourceFixture and checks both the
 * per-entry results and the entries as reloaded from the data source. Run takes an action and the
 * entries, collects any setup replies queued with Answer, and returns one result per entry the
 * action accepts, or null when setup is cancelled. Saved reloads an entry, so assertions see what
 * was persisted rather than the in-memory object. The tests cover which connection types each
 * action picks, how settings move between types, the AppleScript safety rules, MAC detection
 * through a script named arp on PATH, and the edit-right and missing-parameter checks.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class BatchActionTests : DataSourceFixture
    {
        /// <summary>
        /// Builds an unsaved connection with only a name and type; Save persists the entries and
        /// returns them in the order given.
        /// </summary>
        static Connection Entry(ConnectionType type, string name) => new Connection { Name = name, ConnectionType = type };

        [Fact]
        public void AutomaticWebPointsWebBrowserEntriesAtThePlaceholders()
        {
            var entries = Save(Entry(ConnectionType.WebBrowser, "a"), Entry(ConnectionType.WebBrowser, "b"), Entry(ConnectionType.Putty, "c"));
            entries[0].Web.UserNameControlId = "login";

            // Only the two web browser entries produce results; the Putty entry is skipped and
            // gets no result at all.
            var results = Run(new BatchActionAutomaticWeb(), entries);

            Assert.Equal(new[] { BatchActionResultStatus.Success, BatchActionResultStatus.Success }, results.Select(r => r.Status).ToArray());
            // Both browser entries end with the [UserName] and [Password] placeholders, and the
            // first entry's existing login control id is overwritten.
            Assert.All(entries.Take(2).Select(Saved), c => Assert.Equal(("[UserName]", "[Password]"), (c.Web.UserNameControlId, c.Web.PasswordControlId)));
            Assert.Null(Saved(entries[2]).Web.UserNameControlId);
        }

        [Fact]
        public void AVaultEntryIsSavedToTheVault()
        {
            // The entry goes into the private vault's data source, not the shared one; Refresh
            // reloads PrivateConnectionManager.Connections so it can be passed to Run.
            PrivateConnectionManager.DataSource.SaveConnection(Entry(ConnectionType.WebBrowser, "mine"));
            PrivateConnectionManager.Refresh();

            var results = Run(new BatchActionAutomaticWeb(), PrivateConnectionManager.Connections);

            Assert.Equal(BatchActionResultStatus.Success, Assert.Single(results).Status);
            Assert.Equal("[UserName]", PrivateConnectionManager.DataSource.LoadConnections().Single().Web.UserNameControlId);
            // The change is saved back to the vault only; the shared data source's file is never
            // created.
            Assert.False(File.Exists(dataSource.FileName));
        }

        [Fact]
        public void ConvertITermMovesItsSettingsToTheChosenTerminalType()
        {
            var entries = Save(Entry(ConnectionType.ITerm, "a"), Entry(ConnectionType.ITerm, "b"), Entry(ConnectionType.WebBrowser, "c"));
            entries[0].ITerm = new ITermConnection { Host = "srv1", HostPort = 2222, Username = "root" };
            // The reply 3 picks the SSHShell terminal type from the numbered menu the action
            // prints.
            Answer("3\n");

            var results = Run(new BatchActionConvertITermToSsh(), entries);

            // Only the two ITerm entries produce results. Host, port and user name move to the
            // Terminal settings and the ITerm host is cleared, so the entry is not left holding
            // two copies.
            Assert.Equal(2, results.Count);
            Assert.Contains("3) SSHShell", output.ToString());
            var converted = Saved(entries[0]);
            Assert.Equal(ConnectionType.TerminalSSHShell, converted.ConnectionType);
            Assert.Equal(("srv1", 2222, "root"), (converted.Terminal.Host, converted.Terminal.HostPort, converted.Terminal.Username));
            Assert.Null(converted.ITerm.Host);
            Assert.Equal(ConnectionType.TerminalSSHShell, Saved(entries[1]).ConnectionType);
            Assert.Equal(ConnectionType.WebBrowser, Saved(entries[2]).ConnectionType);
        }

        [Fact]
        public void ConvertPuttyMovesItsSettingsOrCancelsTheBatch()
        {
            var entries = Save(Entry(ConnectionType.Putty, "a"), Entry(ConnectionType.Putty, "b"), Entry(ConnectionType.ITerm, "c"));
            entries[1].Putty = new PuttyConnection { Host = "srv2", HostPort = 23, Username = "admin" };
            // The reply 5 cancels setup, so Run returns null and no entry is touched; a new action
            // is then run with reply 4, which picks Telnet.
            Answer("5\n");

            Assert.Null(Run(new BatchActionConvertPuttyRebexToDaldevelTerminal(), entries));

            Answer("4\n");
            var results = Run(new BatchActionConvertPuttyRebexToDaldevelTerminal(), entries);

            Assert.Equal(2, results.Count);
            var converted = Saved(entries[1]);
            Assert.Equal(ConnectionType.TerminalTelnet, converted.ConnectionType);
            Assert.Equal(("srv2", 23, "admin"), (converted.Terminal.Host, converted.Terminal.HostPort, converted.Terminal.Username));
            // The host, port 23 and user name are moved out of the Putty settings, and the ITerm
            // entry is ignored by this action.
            Assert.Null(converted.Putty.Host);
            Assert.Equal(ConnectionType.ITerm, Saved(entries[2]).ConnectionType);
        }

        [Fact]
        public void ConvertWebBrowserToWebMakesWebCredentialEntries()
        {
            var entries = Save(Entry(ConnectionType.WebBrowser, "a"), Entry(ConnectionType.WebBrowser, "b"), Entry(ConnectionType.ITerm, "c"));
            var source = entries[0];
            source.WebBrowserUrl = "https://intranet.example.test/login";
            source.WebBrowserApplication = WebBrowserApplication.Firefox;
            source.Web.UserName = "alice";
            source.Web.Password = "pw";
            source.Web.PasswordControlId = "pass";
            // EnableWebBrowserExtension set to true becomes the Highlight extension mode on the
            // converted entry.
            source.Web.EnableWebBrowserExtension = true;
            source.Web.OTPTimeStep = 30;
            source.Web.EquivalentUrlItemsList.Add(new EquivalentUrlItem { CompareType = BrowserExtensionLinkerCompareType.Host, Url = "intranet2.example.test" });

            var results = Run(new BatchActionConvertWebBrowserToWeb(), entries);

            // Both browser entries are converted to generic credentials with the Web data-entry
            // type. URL, user name, password, password control id, OTP time step, browser and
            // equivalent URLs all carry over.
            Assert.Equal(2, results.Count);
            var converted = Saved(source);
            Assert.Equal(ConnectionType.GenericCredentials, converted.ConnectionType);
            Assert.True(converted.DataEntry.HasType(DataEntryConnectionType.Web));
            Assert.Equal(("https://intranet.example.test/login", "alice", "pw", "pass", 30), (converted.DataEntry.Url, converted.DataEntry.WebUserName, converted.DataEntry.WebPassword, converted.DataEntry.WebPasswordHtmlElementName, converted.DataEntry.WebOTPTimeStep));
            Assert.Equal(WebBrowserExtensionMode.Highlight, converted.DataEntry.WebBrowserExtensionMode);
            Assert.Equal(WebBrowserApplication.Firefox, converted.DataEntry.WebBrowserApplication);
            Assert.Equal("intranet2.example.test", Assert.Single(converted.DataEntry.EquivalentUrlItemsList).Url);
            Assert.Equal(ConnectionType.ITerm, Saved(entries[2]).ConnectionType);
        }

        [Fact]
        public void ConvertWebToWebBrowserTakesOnlyWebCredentialEntries()
        {
            var entries = Save(Entry(ConnectionType.GenericCredentials, "a"), Entry(ConnectionType.GenericCredentials, "b"), Entry(ConnectionType.GenericCredentials, "c"));
            foreach (var entry in entries.Take(2))
            {
                // Only the first two entries get the Web connection type info; the third stays a
                // plain generic credential, which the action must skip.
                entry.DataEntry.ConnectionTypeInfos.Add(new Daldevel.RemoteDesktopManager.Business.DataEntries.DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, ""));
            }
            entries[0].DataEntry.Url = "https://mail.example.test";
            entries[0].DataEntry.WebUserName = "bob";
            entries[0].DataEntry.WebBrowserApplication = WebBrowserApplication.Safari;
            entries[0].DataEntry.WebBrowserExtensionMode = WebBrowserExtensionMode.Highlight;

            var results = Run(new BatchActionConvertWebToWebBrowser(), entries);

            Assert.Equal(2, results.Count);
            var converted = Saved(entries[0]);
            Assert.Equal(ConnectionType.WebBrowser, converted.ConnectionType);
            // The browser application is stored as the entry's subtype text, so Safari becomes the
            // string "Safari".
            Assert.Equal(("https://mail.example.test", "bob", "Safari"), (converted.WebBrowserUrl, converted.Web.UserName, converted.ConnectionSubType));
            Assert.Equal(WebBrowserExtensionMode.Highlight, converted.Web.WebBrowserExtensionMode);
            // The Web type info is removed from the data entry after conversion. The second entry
            // had no extension mode set, so it comes out Disabled.
            Assert.Empty(converted.DataEntry.ConnectionTypeInfos);
            Assert.Equal(WebBrowserExtensionMode.Disabled, Saved(entries[1]).Web.WebBrowserExtensionMode);
            Assert.Equal(ConnectionType.GenericCredentials, Saved(entries[2]).ConnectionType);
        }

        [Fact]
        public void CustomAppleScriptRunsTheScriptForEachEntry()
        {
            var entries = Save(Entry(ConnectionType.Putty, "a"), Entry(ConnectionType.WebBrowser, "b"));
            // The first reply is the script body and the second is a menu choice; 1 lets the batch
            // proceed.
            Answer("get name of _connection\n1\n");

            var results = Run(new BatchActionCustomAppleScript(), entries);

            Assert.All(results, r => Assert.Equal(BatchActionResultStatus.Success, r.Status));
            // Before the body runs, the action binds _connection to the entry by its ID, so the
            // same script applies to each entry in turn.
            Assert.Contains("set _connection to entry id \"" + entries[1].ID + "\"", output.ToString());
            Assert.Contains("get name of _connection", output.ToString());
        }

        [Fact]
        public void CustomAppleScriptSetupRefusesUnsafeScriptsToNonAdministrators()
        {
            var action = new BatchActionCustomAppleScript();
            // Scripts that set a password, a passphrase, the group or the security property are
            // refused for a non-administrator; each refusal makes Setup return null and prints
            // that only an administrator may run such a script.
            foreach (var script in new[] { "set password of _connection to \"x\"", "set passphrase of x to \"y\"", "set _connection.group to \"g\"", "set value of property \"security\" to 1" })
            {
                Answer(script + "\n1\n\n");
                Assert.Null(action.Setup([]));
            }
            Assert.Contains("only an administrator", output.ToString());

            // A script that only reads passwordcontrolid is allowed even though the text contains
            // "password".
            Answer("get passwordcontrolid of _connection\n1\n");
            Assert.NotNull(action.Setup([]));

            // Once the context is an administrator the same password-setting script passes.
            // Choosing 2 at the menu still makes Setup return null, so it cancels regardless of
            // rights.
            dataSource.Context.IsAdministrator = true;
            Answer("set password of _connection to \"x\"\n1\n");
            Assert.NotNull(action.Setup([]));

            Answer("set password of _connection to \"x\"\n2\n");
            Assert.Null(action.Setup([]));
        }

        [Fact]
        public void DetectMacAddressStoresTheAddressOrReportsItMissing()
        {
            // Takes the first network interface with a non-zero hardware address that also has an
            // IPv4 address, so the first entry points at this machine.
            var own = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.GetPhysicalAddress().GetAddressBytes().Any(b => b != 0))
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => (n, u.Address)))
                .First(p => p.Address.AddressFamily == AddressFamily.InterNetwork);
            var arp = Path.Combine(home, "arp");
            File.WriteAllText(arp, "#!/bin/sh\necho '? (192.0.2.77) at 02:00:00:00:00:77 [ether] on eth0'\n");
            Process.Start("chmod", "+x " + arp).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", home + ":" + path);
            // The entries cover the local address, an address with a :3389 port suffix, an address
            // arp does not know, and an SSH terminal entry whose address sits in Terminal.Host
            // instead of Host.
            var entries = Save(new Connection { Host = own.Address.ToString() }, new Connection { Host = "192.0.2.77:3389" }, new Connection { Host = "192.0.2.78" }, new Connection { ConnectionType = ConnectionType.TerminalSSHShell, Terminal = { Host = "192.0.2.77" } });

            try
            {
                var results = Run(new BatchActionDetectMacAddress(), entries);

                Assert.Equal(new[] { BatchActionResultStatus.Success, BatchActionResultStatus.Success, BatchActionResultStatus.Error, BatchActionResultStatus.Success }, results.Select(r => r.Status).ToArray());
                // The local entry's MAC comes from the interface itself, written as lower-case
                // two-digit hex pairs joined by colons.
                Assert.Equal(string.Join(":", own.n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2"))), Saved(entries[0]).MetaInformation.MAC);
                Assert.Equal("02:00:00:00:00:77", Saved(entries[1]).MetaInformation.MAC);
                Assert.Equal("The MAC address could not be detected.", results[2].Message);
                // A failed detection leaves the stored MAC null rather than writing an empty
                // value.
                Assert.Null(Saved(entries[2]).MetaInformation.MAC);
                Assert.Equal("02:00:00:00:00:77", Saved(entries[3]).MetaInformation.MAC);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void WithoutEditRightNoActionRunsButAnAdministratorMayEdit()
        {
            BaseBatchAction[] actions = [new BatchActionAutomaticWeb(), new BatchActionConvertITermToSsh(), new BatchActionConvertPuttyRebexToDaldevelTerminal(), new BatchActionConvertWebBrowserToWeb(), new BatchActionConvertWebToWebBrowser(), new BatchActionCustomAppleScript(), new BatchActionDetectMacAddress()];
            var entry = Save(Entry(ConnectionType.WebBrowser, "a"))[0];
            // With edit rights removed, CanExecute is false for all seven actions. Making the
            // context an administrator restores it, so administrator rights override AllowEdit.
            dataSource.Context.AllowEdit = false;

            Assert.All(actions, action => Assert.False(action.CanExecute(entry, new BatchActionParameter())));

            dataSource.Context.IsAdministrator = true;
            Assert.True(new BatchActionAutomaticWeb().CanExecute(entry, new BatchActionParameter()));
        }

        [Fact]
        public void AWrongParameterChangesNothing()
        {
            var entry = Save(Entry(ConnectionType.ITerm, "a"))[0];
            entry.ITerm.Host = "srv";

            // Executing directly with an empty parameter, skipping setup, gives Unknown for both
            // conversions. The entry keeps its host and type in memory and in storage.
            Assert.Equal(BatchActionResultStatus.Unknown, new BatchActionConvertITermToSsh().Execute(entry, new BatchActionParameter()).Status);
            Assert.Equal(BatchActionResultStatus.Unknown, new BatchActionConvertPuttyRebexToDaldevelTerminal().Execute(entry, new BatchActionParameter()).Status);
            Assert.Equal("srv", entry.ITerm.Host);
            Assert.Equal(ConnectionType.ITerm, Saved(entry).ConnectionType);

            // The AppleScript action instead reports an error with a message, because it has no
            // script to run.
            var result = new BatchActionCustomAppleScript().Execute(entry, new BatchActionParameter());
            Assert.Equal((BatchActionResultStatus.Error, "The parameter is missing."), (result.Status, result.Message));
        }
    }
}
