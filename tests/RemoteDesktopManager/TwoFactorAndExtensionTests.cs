/*
 * Exercises two-factor validation and browser-extension version checks against the fixture's data
 * source, scripted console answers and captured output. The validation tests queue answers with
 * Answer before each call that prompts. They then check the result against the captured output or
 * against the settings saved in DataSources.xml. One test reaches NSApplication's main queue by
 * reflection, so a worker thread's validation can finish on a loop run by the test thread. The
 * extension test builds fake installs under the fixture's home directory and serves published
 * versions from a local HttpListener that registers a single callback.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using OtpNet;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class TwoFactorAndExtensionTests : DataSourceFixture
    {
        [Fact]
        public void TheValidationRulesDependOnTheInfo()
        {
            // A null info fails both mode-specific checks but passes Validate, so Validate treats
            // a missing configuration differently from ValidateDataSourceMode and
            // ValidateServerMode.
            Assert.False(TwoFactorManager.ValidateDataSourceMode(null, dataSource));
            Assert.True(TwoFactorManager.Validate(null));
            Assert.False(TwoFactorManager.ValidateServerMode(null));
            // A default TwoFactorInfo passes and the out-of-range enum value 99 fails. Yubikey is
            // accepted in data-source mode but rejected in server mode.
            Assert.True(TwoFactorManager.ValidateDataSourceMode(new TwoFactorInfo(), dataSource));
            Assert.False(TwoFactorManager.ValidateDataSourceMode(new TwoFactorInfo { AuthenticationType = (TwoFactorAuthenticationType)99 }, dataSource));
            Assert.True(TwoFactorManager.ValidateDataSourceMode(new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Yubikey }, dataSource));
            Assert.False(TwoFactorManager.ValidateServerMode(new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Yubikey }));
            Assert.Equal(TwoFactorAuthenticationType.Duo, TwoFactorManager.FindByName("Duo").AuthenticationType);

            // Data-source mode copies the hostname and username from the data source into the info
            // before it pushes. The captured output records that the push was refused, which is
            // why validation returns false here.
            dataSource.DuoApiHostname = "api.duo.example.test";
            dataSource.DuoUsername = "alice";
            var duo = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Duo, IsConfigured = true };
            Assert.False(TwoFactorManager.ValidateDataSourceMode(duo, dataSource));
            Assert.Equal(("api.duo.example.test", "alice"), (duo.DuoApiHostname, duo.DuoUsername));
            Assert.Contains("[duo] push to alice at api.duo.example.test: refused", output.ToString());
        }

        [Fact]
        public void TheAuthenticatorCodeMustMatchTheSecret()
        {
            // The 20 ASCII bytes are Base32-encoded because the manager stores the secret in that
            // form and the TOTP code below is computed from it.
            var secret = Base32Encoding.ToString(Encoding.ASCII.GetBytes("12345678901234567890"));
            DataSourceManager.DataSources.Add(dataSource);
            // Each answer is a line followed by a menu choice. The second edit gives an empty
            // line, and the assertion below shows that the secret saved by the first edit is kept.
            Answer(secret + "\n2\n");
            TwoFactorManager.EditDataSourceMFA(dataSource);
            Answer("\n2\n");
            TwoFactorManager.EditDataSourceMFA(dataSource);
            DataSourceManager.DataSources.Remove(dataSource);
            // The info is read back from DataSources.xml rather than from the in-memory data
            // source, so the assertion checks what was persisted.
            var info = SerializationManager.LoadObjectFromFile<DataSourceExporter>(Path.Combine(DataDirectory, "DataSources.xml"), false).DataSourceList.Single().Context.CustomSecurity.UserSettings.TwoFactorInfo;
            Assert.Equal((TwoFactorAuthenticationType.GoogleAuthenticator, secret), (info.AuthenticationType, info.Secret));

            // ComputeTotp uses the current time step, so this code only matches if validation runs
            // within the same step.
            var code = new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();
            Answer(code + "\n1\n");
            Assert.True(TwoFactorManager.ValidateDataSourceMode(info, dataSource));
            // Any six digits other than the current code will fail. The conditional covers the
            // case where the real code happens to be 000000.
            Answer((code == "000000" ? "111111" : "000000") + "\n1\n");
            Assert.False(TwoFactorManager.ValidateDataSourceMode(info, dataSource));
        }

        [Fact]
        public void AWorkerThreadGetsTheCodeCheckedOnTheRunningMainLoop()
        {
            var secret = Base32Encoding.ToString(Encoding.ASCII.GetBytes("12345678901234567890"));
            var info = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator, IsConfigured = true, Secret = secret };
            Answer(new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp() + "\n1\n");
            // This thread runs the stand-in's main loop as NSApplication.Main would, until the worker is done.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // running and mainQueue are private statics of NSApplication. Init runs first, and
            // then running is set to true by hand, so the worker thread finds a main loop in the
            // running state.
            var running = typeof(NSApplication).GetField("running", flags);
            var queue = (BlockingCollection<Action>)typeof(NSApplication).GetField("mainQueue", flags).GetValue(null);
            NSApplication.Init();
            running.SetValue(null, true);
            var valid = false;
            new Thread(() =>
            {
                valid = TwoFactorManager.Validate(info);
                // The worker posts an action that clears running only after Validate has returned.
                // This makes it the last action the loop below needs to execute.
                queue.Add(() => running.SetValue(null, false));
            }).Start();

            // Queued actions run in order on this thread, including any work Validate posts from
            // the worker. The loop stops as soon as an action leaves running false.
            foreach (var action in queue.GetConsumingEnumerable())
            {
                action();
                if (!(bool)running.GetValue(null)) break;
            }

            // valid is written on the worker before it posts the stop action. The loop only exits
            // after running that action, so the assignment has already happened.
            Assert.True(valid);
        }

        /// <summary>
        /// Writes a fixed two-byte header followed by raw deflate output, with no trailing
        /// checksum. leaveOpen keeps the MemoryStream usable after the DeflateStream is disposed,
        /// and disposing it flushes the final block before ToArray runs.
        /// </summary>
        static byte[] Zlib(byte[] data)
        {
            var memory = new MemoryStream();
            memory.Write(new byte[] { 0x78, 0x9C }, 0, 2);
            using (var deflate = new DeflateStream(memory, CompressionMode.Compress, true))
            {
                deflate.Write(data, 0, data.Length);
            }
            return memory.ToArray();
        }

        /// <summary>
        /// Builds a minimal xar archive: a big-endian header, then the compressed XML table of
        /// contents, then the compressed file data at heap offset 0. The TOC nests fileName inside
        /// an ext.safariextension directory entry, and its length field records the compressed size
        /// of the data.
        /// </summary>
        static void WriteXar(string path, string fileName, byte[] content)
        {
            var data = Zlib(content);
            var toc = Zlib(Encoding.UTF8.GetBytes($"<xar><toc><file id=\"1\"><name>ext.safariextension</name><file id=\"2\"><name>{fileName}</name><data><offset>0</offset><length>{data.Length}</length><encoding style=\"application/x-gzip\"/></data></file></file></toc></xar>"));
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write(Encoding.ASCII.GetBytes("xar!"));
            // HostToNetworkOrder makes each field big-endian, and the casts select the 2-byte and
            // 8-byte overloads. The 28 matches the header bytes actually written: 4 magic + 2 + 2
            // + 8 + 8 + 4.
            writer.Write(IPAddress.HostToNetworkOrder((short)28));
            writer.Write(IPAddress.HostToNetworkOrder((short)1));
            writer.Write(IPAddress.HostToNetworkOrder((long)toc.Length));
            writer.Write(IPAddress.HostToNetworkOrder(0L));
            writer.Write(0);
            writer.Write(toc);
            writer.Write(data);
        }

        [Fact]
        public void InstalledExtensionsAreComparedWithTheProductPage()
        {
            // Each fake install puts a version where its check reads it. Chrome gets a 1.2.3_0
            // folder under the extension ID, Firefox an .xpi zip whose manifest.json says 2.0.1,
            // and Safari a .safariextz whose Info.plist says 5.1.0.
            var support = Path.Combine(home, "Library", "Application Support");
            Directory.CreateDirectory(Path.Combine(support, "Google/Chrome/Default/Extensions/neimonjjffhehnojilepgfejkneaidmo/1.2.3_0"));
            var firefox = Path.Combine(support, "Firefox/Profiles/abc.default/extensions");
            Directory.CreateDirectory(firefox);
            using (var xpi = ZipFile.Open(Path.Combine(firefox, "DWLFirefox@daldevel.net.xpi"), ZipArchiveMode.Create))
            using (var manifest = new StreamWriter(xpi.CreateEntry("manifest.json").Open()))
            {
                manifest.Write("{\"name\": \"Web Login\", \"version\": \"2.0.1\"}");
            }
            Directory.CreateDirectory(Path.Combine(home, "Library/Safari/Extensions"));
            WriteXar(Path.Combine(home, "Library/Safari/Extensions/Daldevel Web Login.safariextz"), "Info.plist",
                Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><plist version=\"1.0\"><dict><key>CFBundleVersion</key><string>5.1.0</string></dict></plist>"));

            // Binding to port 0 lets the OS pick a free port. The listener is then stopped so the
            // HttpListener can take that port as its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var server = new HttpListener { Prefixes = { url } };
            server.Start();
            server.BeginGetContext(result =>
            {
                var context = server.EndGetContext(result);
                var page = Encoding.UTF8.GetBytes("WebLoginChrome.Version=1.3.0\r\nWebLoginFirefox.Version=2.0.1\r\nWebLoginSafari.Version=5.1.0\r\nWebLoginOpera.Version=1.0.0");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }, null);
            // The callback ignores the request path, so productInfo.htm under the prefix receives
            // the version page.
            OptionManager.Options.ProductInfoUrl = url + "productInfo.htm";

            // Chrome 1.2.3 is below the published 1.3.0, so it needs an update. Firefox 2.0.1 and
            // Safari 5.1.0 equal their published versions. Opera is listed on the page but has no
            // install, so it reports NotInstalled.
            Assert.Equal(ExtensionStatus.NeedUpdate, BrowserExtensionManager.ChromePluginState());
            Assert.Equal(ExtensionStatus.Installed, BrowserExtensionManager.FirefoxPluginState());
            Assert.Equal(ExtensionStatus.Installed, BrowserExtensionManager.SafariPluginState());
            Assert.True(BrowserExtensionManager.IsSafariExtensionIntalled());
            Assert.Equal(ExtensionStatus.NotInstalled, BrowserExtensionManager.OperaPluginState());
        }
    }
}
