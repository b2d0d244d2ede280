/*
 * Checks the OpenVPN, OpenVPN Connect and WinBox add-ons against fake application bundles that
 * shell scripts create under the temporary HOME. The scripts log their arguments to a file, so the
 * launches can be checked from the log. The Tunnelblick test also writes to the system-wide
 * Tunnelblick folder and reads the preferences plist through Foundation, while the WinBox test
 * polls the log because its launches are not awaited.
 */
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.AddOn;
using Daldevel.RemoteDesktopManager.Data;
using Foundation;
using Newtonsoft.Json.Linq;
using RemoteDesktopManager.AddOn;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class OpenVPNAndWinBoxTests : HomeFixture
    {
        string Log => Path.Combine(home, "client.log");

        /// <summary>
        /// Writes a shell script with a shebang and makes it executable, waiting for chmod so the
        /// file can be run as soon as this returns.
        /// </summary>
        void InstallExecutable(string path, string script)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        [Fact]
        public void TunnelblickGetsTheBundleAndItsPreferencesThenConnects()
        {
            // An empty Tunnelblick.app folder under the home's Applications is the only
            // Tunnelblick install the test provides.
            Directory.CreateDirectory(Path.Combine(home, "Applications", "Tunnelblick.app"));
            var preferences = Path.Combine(home, "Library/Preferences/net.tunnelblick.tunnelblick.plist");
            Directory.CreateDirectory(Path.GetDirectoryName(preferences));
            // A setting that already exists in the preferences must still be there after the
            // add-on writes its own keys.
            var existing = new NSMutableDictionary { ["keyboardShortcut"] = NSNumber.FromInt32(3) };
            existing.WriteToFile(preferences, true);
            var addOn = new OpenVPNAddOn();
            var parameters = new OpenVPNConfiguration { Name = "Office", ConfigurationData = "client\nremote vpn.example.test 1194\n", AuthStoreCredentials = true }.ToXml();
            parameters = addOn.SetUserName(parameters, "alice", null);
            // The space and the quotes in the password check that it is escaped when it is put
            // into the AppleScript.
            parameters = addOn.SetPassword(parameters, "pw \"1\"", null);
            // The per-user folder holds the copy that an earlier open left.
            var userCopy = Path.Combine("/Library/Application Support/Tunnelblick/Users", Environment.UserName, "Remote Desktop Manager - Office Test.tblk/Contents/Resources/Office.ovpn");
            Directory.CreateDirectory(Path.GetDirectoryName(userCopy));
            File.WriteAllText(userCopy, "client\nremote old.example.test 1194\n");

            // Open gives back null for Tunnelblick; the work it did is checked through the files
            // and the captured script.
            Assert.Null(addOn.Open(parameters, null, null));
            var copied = File.ReadAllText(userCopy);
            // The system-wide folder is removed right after reading, since it lies outside the
            // temporary home that Dispose deletes.
            Directory.Delete("/Library/Application Support/Tunnelblick", true);

            var profile = Path.Combine(home, "Library/Application Support/Tunnelblick/Configurations/Remote Desktop Manager - Office Test.tblk/Contents/Resources/Office.ovpn");
            Assert.Equal("client\nremote vpn.example.test 1194\n", File.ReadAllText(profile));
            // The old copy in the per-user folder is replaced by the new profile text.
            Assert.Equal(File.ReadAllText(profile), copied);
            var written = NSDictionary.FromFile(preferences);
            Assert.Equal("3", written["keyboardShortcut"].ToString());
            // The bundle name combines the configuration name with " Test"; the downroot keys are
            // added under that name alongside the existing setting.
            Assert.True(((NSNumber)written["Remote Desktop Manager - Office Test-skipWarningAboutDownroot"]).BoolValue);
            Assert.True(((NSNumber)written["Remote Desktop Manager - Office Test-useDownRootPlugin"]).BoolValue);
            Assert.Contains("tell application \"Tunnelblick\" to connect \"Remote Desktop Manager - Office Test\"", output.ToString());
            Assert.Contains("set value of text field 2 of tunnelblickLoginWindow to \"pw \\\"1\\\"\"", output.ToString());
            // The script waits for the passphrase window one second at a time, up to maxDelay.
            Assert.Contains("\t\t\trepeat until (tunnelblickPassphraseWindow is not null) or (theDelay ≥ maxDelay)\n\t\t\t\tdelay 1\n", output.ToString());
        }

        [Fact]
        public void OpenVPNCredentialsComeBackOnlyWhenStored()
        {
            var addOn = new OpenVPNAddOn();
            var parameters = addOn.SetPassword(addOn.SetUserName(new OpenVPNConfiguration { Name = "Office" }.ToXml(), "alice", null), "s3cret", null);

            // Without AuthStoreCredentials the XML does not contain the password as plain text,
            // and both getters return null.
            Assert.DoesNotContain("s3cret", parameters);
            Assert.Null(addOn.GetUserName(parameters, null));
            Assert.Null(addOn.GetPassword(parameters, null));

            // Turning the flag on for the same configuration makes both values readable again, so
            // they were kept in the XML all along.
            var stored = OpenVPNConfiguration.FromXml(parameters);
            stored.AuthStoreCredentials = true;
            Assert.Equal("alice", addOn.GetUserName(stored.ToXml(), null));
            Assert.Equal("s3cret", addOn.GetPassword(stored.ToXml(), null));
        }

        [Fact]
        public void OpenVPNConnectImportsTheProfileOnceThenConnectsByItsId()
        {
            var state = Path.Combine(home, "Library/Application Support/OpenVPN Connect/config.json");
            Directory.CreateDirectory(Path.GetDirectoryName(state));
            // The profile list is a JSON string nested inside the persist:root value, as the fake
            // application writes it.
            var profiles = new JObject { ["profiles"] = new JObject { ["p1"] = new JObject { ["id"] = "profile-1", ["profileDisplayName"] = "Office VPN", ["filePath"] = Path.Combine(home, "imported.ovpn") } } };
            var imported = new JObject { ["persist:root"] = new JObject { ["status"] = profiles.ToString() }.ToString() };
            File.WriteAllText(Path.Combine(home, "imported.json"), imported.ToString());
            // Each launch logs its arguments; an --import-profile launch also copies in a state
            // that lists profile-1, just as a real import would register it.
            InstallExecutable(Path.Combine(home, "Applications/OpenVPN Connect.app/Contents/MacOS/OpenVPN Connect"),
                $"echo \"$@\" >> '{Log}'\ncase \"$1\" in --import-profile=*) cp '{home}/imported.json' '{state}';; esac");
            var addOn = new OpenVPNConnectAddOnOpener();
            var parameters = new OpenVPNConnectConfiguration { ProfileType = OpenVPNConnectProfileType.Data, ProfileData = "client\n", ProfileName = "Office VPN", Minimized = true }.ToXml();
            var entry = new Connection { Name = "Office", Group = "VPN" };

            // On the first open the profile is unknown, so it is written to a temporary .ovpn
            // file, imported under its name, the app is quit, and then it connects minimized by
            // profile ID.
            var first = addOn.Open(parameters, null, entry);
            first.Process.WaitForExit();
            addOn.Open(parameters, null, entry).Process.WaitForExit();

            var lines = File.ReadAllLines(Log);
            // Four lines: import, quit and connect from the first open, and only a connect from
            // the second, because the profile was found in the state.
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("--import-profile=" + Path.Combine(home, "Library/Application Support/Remote Desktop Manager/Temp"), lines[0]);
            Assert.EndsWith(".ovpn --name=Office VPN", lines[0]);
            Assert.Equal(new[] { "--quit", "--minimize --connect-shortcut=profile-1", "--minimize --connect-shortcut=profile-1" }, lines.Skip(1).ToArray());
            Assert.Equal("Office VPN", first.Name);

            // An inline profile with no name of its own is found by the entry's name it was imported under.
            var unnamed = new OpenVPNConnectConfiguration { ProfileType = OpenVPNConnectProfileType.Data, ProfileData = "client\n" }.ToXml();
            // This profile is not minimized, so the connect line has no --minimize.
            addOn.Open(unnamed, null, new Connection { Name = "Office VPN" }).Process.WaitForExit();
            Assert.Equal("--connect-shortcut=profile-1", File.ReadAllLines(Log).Skip(4).Single());

            var missing = new OpenVPNConnectConfiguration { ProfileType = OpenVPNConnectProfileType.File, ProfilePath = Path.Combine(home, "none.ovpn") }.ToXml();
            // A file profile whose path does not exist makes Open return null.
            Assert.Null(addOn.Open(missing, null, entry));
        }

        [Fact]
        public void WinBoxStartsWithTheAddressAndTheCredentials()
        {
            InstallExecutable(Path.Combine(home, "Applications/WinBox.app/Contents/MacOS/WinBox"), $"echo \"$@\" >> '{Log}'");
            // OtherParameters is passed through after the credentials.
            var session = new Connection { AddOn = { Host = "10.0.0.1", Port = 8291, UserName = "admin", Password = "pw", Fields = { new AddOnField { Name = "OtherParameters", Value = "-o" } } } };
            var connector = new WinboxAddOnConnector();

            // The result exposes no process; with port 8291 the address is written as host:port.
            Assert.Null(connector.ConnectExternal(null, session).Process);
            session.AddOn.Port = 0;
            // With port 0 the address is the host alone.
            connector.ConnectExternal(null, session);

            // The launches are not waited on, so the log is polled for up to five seconds until it
            // has both lines.
            for (var i = 0; i < 50 && (!File.Exists(Log) || File.ReadAllLines(Log).Length < 2); i++) Thread.Sleep(100);
            // Sorting by length puts the host:port line first, whatever order the two launches
            // finished in.
            Assert.Equal(new[] { "10.0.0.1:8291 admin pw -o", "10.0.0.1 admin pw -o" }, File.ReadAllLines(Log).OrderByDescending(l => l.Length).ToArray());
        }
    }
}
