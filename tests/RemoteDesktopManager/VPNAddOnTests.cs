/*
 * Tests the VPN add-ons against fake applications in the fixture's home directory. Each test
 * checks the AppleScript the add-on prints to captured output and the arguments the fake
 * application receives. Each fake .app is a shell script that writes its arguments to a file, so
 * the file's presence shows whether the add-on launched it. Parameters travel as XML produced by
 * the configuration's ToXml, and the last test round-trips them through the add-on's setters and
 * getters.
 */
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business.AddOn;
using Daldevel.RemoteDesktopManager.Data;
using RemoteDesktopManager.AddOn;
using Xunit;
using static Daldevel.RemoteDesktopManager.Data.CiscoAnyConnectVPNConfiguration;

namespace Tests.RemoteDesktopManager
{
    public class VPNAddOnTests : HomeFixture
    {
        /// <summary>
        /// The .app path is a single executable script rather than a bundle directory. WaitForExit
        /// ensures chmod has finished before the add-on tries to run it.
        /// </summary>
        string InstallApplication(string name, string script)
        {
            Directory.CreateDirectory(Path.Combine(home, "Applications"));
            var path = Path.Combine(home, "Applications", name + ".app");
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        string Arguments => Path.Combine(home, "arguments");

        [Fact]
        public void CiscoFillsItsWindowsThenAnswersThePromptsInOrder()
        {
            // The fake application records its arguments and then stays running for 20 seconds.
            InstallApplication("Cisco Secure Client", $"echo \"$@\" > {Arguments}; sleep 20");
            var configuration = new CiscoAnyConnectVPNConfiguration { Host = "vpn.example.test", Group = "Staff \"A\"", UserName = "alice", Password = "pw", SendPin = true, Pin = "4321", SecondPasswordMode = CiscoAnyConnectSecondPasswordMode.Pushmode, SecondPasswordDeviceNumber = 2 };

            var result = new CiscoAnyConnectVPNAddOn().Open(configuration.ToXml(), null, null);

            Assert.True(result.Success);
            var printed = output.ToString();
            // The host is typed as an AppleScript string. Quotes in the group are
            // backslash-escaped, so Staff "A" appears as Staff \"A\" in the menu item name.
            Assert.Contains("keystroke (\"vpn.example.test\" as string)", printed);
            Assert.Contains("pick menu item \"Staff \\\"A\\\"\" of menu 1", printed);
            Assert.Contains("set value of text field 1 of window 2 to \"alice\"", printed);
            Assert.Equal("connect vpn.example.test", File.ReadAllText(Arguments).Trim());
            // Each keystroke is searched for as a tab-indented line. Every index must be found and
            // in increasing order, so the PIN, user name, password and push2 are typed in that
            // order. The failure message lists the indexes.
            var typed = new[] { "keystroke \"4321\"", "keystroke \"alice\"", "keystroke \"pw\"", "keystroke \"push2\"" }.Select(k => printed.IndexOf("\t" + k)).ToArray();
            Assert.True(typed.All(i => i >= 0) && typed.SequenceEqual(typed.OrderBy(i => i)), string.Join(",", typed));
        }

        [Fact]
        public void CiscoSmsCancelledAtItsPromptStartsNothing()
        {
            InstallApplication("Cisco Secure Client", $"echo \"$@\" > {Arguments}");
            var configuration = new CiscoAnyConnectVPNConfiguration { Host = "vpn.example.test", SecondPasswordMode = CiscoAnyConnectSecondPasswordMode.CustomPromptSMS, SecondPasswordCustomPrompt = "SMS code?" };
            // An empty code followed by choice 2 cancels the custom prompt. Open returns null, and
            // the missing arguments file shows the application was never started.
            Answer("\n2\n");

            Assert.Null(new CiscoAnyConnectVPNAddOn().Open(configuration.ToXml(), null, null));
            Assert.Contains("== SMS code?", output.ToString());
            Assert.False(File.Exists(Arguments));
        }

        [Fact]
        public void AMissingCiscoApplicationGivesAnError()
        {
            // Without an installed application, Open returns null and prints an error, and Close
            // also reports failure.
            Assert.Null(new CiscoAnyConnectVPNAddOn().Open(new CiscoAnyConnectVPNConfiguration { Host = "vpn" }.ToXml(), null, null));
            Assert.Contains("Unable to find the Cisco Secure Client application.", output.ToString());
            Assert.False(new CiscoAnyConnectVPNAddOn().Close("vpn", "", null));
        }

        [Fact]
        public void ViscosityConnectsAndDisconnectsByName()
        {
            var parameters = new ViscosityConfiguration { ConnectionName = "Office \"HQ\"" }.ToXml();
            var addOn = new ViscosityAddOn();

            // Open names the connection after ConnectionName with its quotes intact, and the
            // printed AppleScript escapes them. Close disconnects using the name taken from the
            // parameters, as the printed disconnect line shows.
            Assert.Equal("Office \"HQ\"", addOn.Open(parameters, null, null).Name);
            Assert.True(addOn.Close("Office", parameters, null));

            Assert.Contains("\ttell application \"Viscosity\" to connect \"Office \\\"HQ\\\"\"", output.ToString());
            Assert.Contains("\ttell application \"Viscosity\" to disconnect \"Office \\\"HQ\\\"\"", output.ToString());
            // SetHost returns the parameters unchanged for this add-on.
            Assert.Equal(parameters, addOn.SetHost(parameters, "ignored", null));
        }

        [Fact]
        public void TheParameterSettersKeepTheOtherFields()
        {
            var addOn = new CiscoAnyConnectVPNAddOn();
            var parameters = new CiscoAnyConnectVPNConfiguration { Host = "vpn", UserName = "alice", Pin = "1" }.ToXml();

            // Each setter returns new XML that has to be reassigned. The final checks show the
            // user name and Pin survive all three updates.
            parameters = addOn.SetHost(parameters, "vpn2", null);
            parameters = addOn.SetPassword(parameters, "pw", null);
            parameters = addOn.SetDomain(parameters, "CORP", null);

            Assert.Equal(("vpn2", "alice", "pw", "CORP"), (addOn.GetHost(parameters, null), addOn.GetUserName(parameters, null), addOn.GetPassword(parameters, null), addOn.GetDomain(parameters, null)));
            Assert.Equal("1", CiscoAnyConnectVPNConfiguration.FromXml(parameters).Pin);
        }
    }
}
