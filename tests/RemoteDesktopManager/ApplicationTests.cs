/*
 * Exercises the application's startup, certificate checks, distinguished-name parsing, tracking
 * links, trial countdown, notification clicks, development-computer detection and update history
 * against the home directory that HomeFixture provides. Startup is tested by launching the real
 * executable under mono as a child process. The other tests call the managers in the same process,
 * set option or policy flags directly and read the prompt and notice text captured in output. The
 * certificate tests share three static self-signed certificates and queue a console reply before
 * each prompt is shown. The application's Tick delegate and the notification center's activation
 * event are private, so they are read by reflection and invoked directly rather than waiting for a
 * timer or a click.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Utils;
using Foundation;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class ApplicationTests : HomeFixture
    {
        // Self-signed, so no chain builds for them.
        static readonly X509Certificate2 first = new X509Certificate2(Convert.FromBase64String("MIICJDCCAY2gAwIBAgIUFRPLOImjpxPQ5onXvQZxssyCHCswDQYJKoZIhvcNAQELBQAwIzEhMB8GA1UEAwwYYS51bnRydXN0ZWQuZXhhbXBsZS50ZXN0MCAXDTI2MTIxNDA2MDU0M1oYDzIxMjYxMTIwMDYwNTQzWjAjMSEwHwYDVQQDDBhhLnVudHJ1c3RlZC5leGFtcGxlLnRlc3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAKfm0bsaG+36jvm8/9l4ULtWQviL0EkR52k5gVkBc4UzmMzl7xfd3Ve7xOjlgpOaQgMyo8Xp/JfM4TE8F9vwjpgTAQfSS7fd2fOirbawjYz4BV/OOpUQyu3T+QYSPBVEjV6LbqvplbjPWUEZ2rBOY3XyaBSki+VZSsglwE3erWXxAgMBAAGjUzBRMB0GA1UdDgQWBBRea8Rt04y1dkB0Nd7cLCyUCwr9+zAfBgNVHSMEGDAWgBRea8Rt04y1dkB0Nd7cLCyUCwr9+zAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAARaFEvgHY7rQuIEam0MtoVn1gASOAAaqFlkTqEAPPECmqpGDA/K0KE8x+KUP0/hWdtFRxII+MscZANrjn9bCC0Bhu32CF6+cmC8tfMokOqW9vjBp3k/zR4ENwz1qiL1FjGQkchlb3C1OUvB/c/yzVH5X+das7lrsGZWvoYD/htA"));
        static readonly X509Certificate2 second = new X509Certificate2(Convert.FromBase64String("MIICJDCCAY2gAwIBAgIUcnSpCQ4LuNtOLNp5/pOgo8GcuUQwDQYJKoZIhvcNAQELBQAwIzEhMB8GA1UEAwwYYi51bnRydXN0ZWQuZXhhbXBsZS50ZXN0MCAXDTI2MTIxNDA2MDU0M1oYDzIxMjYxMTIwMDYwNTQzWjAjMSEwHwYDVQQDDBhiLnVudHJ1c3RlZC5leGFtcGxlLnRlc3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBALsrCCCJa59k3OqttaGGD3Flpcrri+y9uuMmeefI8i92MI4sIrvWrnOqZRlgA03fTbxVy+EC/HKElxLOHd9wUHzvjpEDMM86yL/m6/+3d6Sd2kLsF1u5KR1GSGFm/eOX2ukgbcnugD32qyLHpewNR5ueA2tIYjVDc+ScG3TS3mI3AgMBAAGjUzBRMB0GA1UdDgQWBBQqGGmkIIo8JoaGZN8mwJBdrJml3zAfBgNVHSMEGDAWgBQqGGmkIIo8JoaGZN8mwJBdrJml3zAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAEnbIB0usX7Q/s9n/uJv7q+nvkfI4nFj/S+/NZNZbYQskg/dX6cuIsIl0NjFcPQrvl7fa8bEuZn/6i1eeMsfEBu/ZXFiANYbk5CETM/tg4WAekKRH2EV1rNEhU/MbZbDfV+mZ59aH4um0Fh0G+Zc9gKsMr6EFc11i0lteYAb1FMU"));
        static readonly X509Certificate2 third = new X509Certificate2(Convert.FromBase64String("MIICJDCCAY2gAwIBAgIUNpejBlBcP3sx2prN4QpcJZ32j94wDQYJKoZIhvcNAQELBQAwIzEhMB8GA1UEAwwYYy51bnRydXN0ZWQuZXhhbXBsZS50ZXN0MCAXDTI2MTIxNDA2MDU0M1oYDzIxMjYxMTIwMDYwNTQzWjAjMSEwHwYDVQQDDBhjLnVudHJ1c3RlZC5leGFtcGxlLnRlc3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAMjMnjM6p7mI/oSbc175D/W1sNpsOtlOwlB5mY9/+DQAXNUAJsAEXsR6v0Ze83MQ1wMI+eP9zsK1NsYepQS3AK1WQ0aR0oUdv4+5ZfuIuealBgpdOBRfRYjciq+nDuSor+M1fm9Dkke82EBn5tdPTTBOqDii6I+ZD5T35/IIDbXdAgMBAAGjUzBRMB0GA1UdDgQWBBRKDoXDMQhh2uZZVrBVU0vsF8KepDAfBgNVHSMEGDAWgBRKDoXDMQhh2uZZVrBVU0vsF8KepDAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAF5DmOKWdaIcgvlrBWmrnGBQbQ5RdCn2NTLzH/g5A+6+BpVE9xfNfmDyTkhFokbz+xffbs2rQVR217gep7qci5cgzO6gWtzr0fsBRkp1vxjc4KEdSA06LPtkU4xukSy9ikGTqiZeO006zyXwaGth9eGFInQwUTK663aA5lhOdMw7"));

        /// <summary>
        /// Starts RemoteDesktopManager.exe under mono from the test assembly's directory and
        /// returns the process so callers can read its output, wait for it and signal it.
        /// </summary>
        Process Start()
        {
            // UseShellExecute must be false for RedirectStandardOutput and for the environment
            // override below to take effect; the redirected stream is what the startup test reads
            // the trial notice from.
            var info = new ProcessStartInfo("mono", "RemoteDesktopManager.exe") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            // Pointing HOME at the fixture's home makes the child write its Options.xml,
            // DataSources.xml and Temp folder where the assertions look, not into the real user
            // profile.
            info.EnvironmentVariables["HOME"] = home;
            return Process.Start(info);
        }

        [Fact]
        public void TheApplicationRunsOnceWritesItsFilesAndCleansUpOnExit()
        {
            using var running = Start();
            // A first run with no trial start date yet shows the full 30 days, so this line also
            // shows that the trial clock starts at this launch.
            Assert.Contains("Your trial expires in 30 days. [Buy]", running.StandardOutput.ReadLine());
            Assert.True(File.Exists(Path.Combine(DataDirectory, "Options.xml")));
            // The generated data source file must hold exactly one XML connection data source
            // whose context grants administrator rights.
            var dataSources = SerializationManager.LoadObjectFromFile<DataSourceExporter>(Path.Combine(DataDirectory, "DataSources.xml"), false);
            Assert.True(Assert.IsType<XmlConnectionDataSource>(Assert.Single(dataSources.DataSourceList)).Context.IsAdministrator);

            // A second instance launched while the first is still running must exit on its own
            // with code 255 within 30 seconds instead of starting a second copy.
            using var second = Start();
            Assert.True(second.WaitForExit(30000));
            Assert.Equal(255, second.ExitCode);

            // A nested Temp/session folder is created by hand so the cleanup check below has to
            // remove a whole tree, not only an empty folder.
            Directory.CreateDirectory(Path.Combine(DataDirectory, "Temp", "session"));
            // kill -INT sends SIGINT, so shutdown takes the signal path rather than Process.Kill;
            // after exit the entire Temp folder must be gone.
            Process.Start("kill", "-INT " + running.Id).WaitForExit();
            Assert.True(running.WaitForExit(30000));
            Assert.False(Directory.Exists(Path.Combine(DataDirectory, "Temp")));
        }

        [Fact]
        public void AnIgnoredCertificateCheckAcceptsAnyCertificate()
        {
            // With no flags set, a self-signed certificate checked against an empty chain is
            // rejected.
            Assert.False(ApplicationManager.ValidateCertificate(first, new X509Chain(), false));

            // Either the policy flag or the user option is enough on its own. The policy flag is
            // reset before the option is set, so the last check passes only because of the option.
            PolicyManager.Policy.IgnoreApplicationCertificateErrors = true;
            Assert.True(ApplicationManager.ValidateCertificate(first, new X509Chain(), false));
            PolicyManager.Policy.IgnoreApplicationCertificateErrors = false;

            OptionManager.Options.IgnoreApplicationCertificateErrors = true;
            Assert.True(ApplicationManager.ValidateCertificate(first, new X509Chain(), false));
        }

        [Fact]
        public void AKnownThumbprintIsAccepted()
        {
            // Adding the certificate's thumbprint to the sensitive options' known list is enough
            // to accept it, even though no chain builds.
            OptionManager.OptionSensitive.ApplicationKnownCertificates.Add(first.Thumbprint);

            Assert.True(ApplicationManager.ValidateCertificate(first, new X509Chain(), false));
        }

        [Fact]
        public void ThePromptAcceptsOnceOrForGoodOrAbortsForTenSeconds()
        {
            // The reply 2 accepts the certificate for this session only. The prompt returns true,
            // a later validation of the same certificate passes, and the prompt names the
            // certificate's subject.
            Answer("2\n");
            Assert.True(ApplicationManager.ShowCertificatePrompt(second));
            Assert.True(ApplicationManager.ValidateCertificate(second, new X509Chain(), false));
            Assert.Contains("The certificate of CN=b.untrusted.example.test is not trusted.", output.ToString());

            // The reply 3 accepts for good, so the thumbprint is written through to
            // OptionsSensitive.xml on disk, not just kept in memory.
            Answer("3\n");
            Assert.True(ApplicationManager.ShowCertificatePrompt(first));
            Assert.Contains(first.Thumbprint, File.ReadAllText(Path.Combine(DataDirectory, "OptionsSensitive.xml")));

            // The reply 1 aborts. The test name says the refusal lasts ten seconds; during it,
            // validation fails even after the thumbprint is added to the known list, so the
            // refusal is checked before that list.
            Answer("1\n");
            Assert.False(ApplicationManager.ShowCertificatePrompt(third));
            OptionManager.OptionSensitive.ApplicationKnownCertificates.Add(third.Thumbprint);
            Assert.False(ApplicationManager.ValidateCertificate(third, new X509Chain(), false));
        }

        [Fact]
        public void AFailedHttpsCertificateIsAskedAboutAtTheNextTick()
        {
            // With an empty argument list, phase one returns null. The assertions that follow show
            // it has installed a process-wide HTTPS validation callback on ServicePointManager.
            Assert.Null(ApplicationManager.InitializePhaseOne([]));
            var https = ServicePointManager.ServerCertificateValidationCallback;
            // Tick is a private static Action field on the Application service; reading it by
            // reflection lets the test run one tick without waiting for the timer.
            var tick = (Action)typeof(Daldevel.RemoteDesktopManager.Services.Application).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // When the TLS stack reports no policy errors the callback accepts at once. With chain
            // errors it refuses this connection and, as the test name says, leaves the certificate
            // to be asked about on the next tick.
            Assert.True(https(null, first, new X509Chain(), SslPolicyErrors.None));
            Assert.False(https(null, first, new X509Chain(), SslPolicyErrors.RemoteCertificateChainErrors));

            // With reply 3 queued, the tick shows the prompt for the refused certificate and
            // remembers it permanently, so the same chain error is accepted on the next callback.
            Answer("3\n");
            tick();

            Assert.Contains("The certificate of CN=a.untrusted.example.test is not trusted.", output.ToString());
            Assert.True(https(null, first, new X509Chain(), SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void AMalformedDistinguishedNameIsRefused()
        {
            // A comma-separated list of attribute=value pairs is valid. A string with no attribute
            // name or with an unterminated quoted value is rejected.
            Assert.True(CertificateManager.ValidateDN("CN=host.example.test, O=Example"));
            Assert.False(CertificateManager.ValidateDN("XYZ"));
            Assert.False(CertificateManager.ValidateDN("CN=\"unterminated"));
        }

        [Fact]
        public void TrackingUrlsKeepTheQueryAndFragment()
        {
            // The tracking parameters are appended after the existing query with & and inserted
            // before the fragment: ?x=1#s becomes
            // ?x=1&utm_source=rdm-mac&utm_medium=native&utm_campaign=help#s.
            Assert.Equal("https://a.test/p?x=1&utm_source=rdm-mac&utm_medium=native&utm_campaign=help#s", TrackingManager.CreateUrl("https://a.test/p?x=1#s", TrackingManager.CampaignHelp));
            // A null campaign falls back to utm_campaign=default, and the third argument replaces
            // the default source, giving utm_source=code.
            Assert.Equal("https://a.test/?utm_source=code&utm_medium=native&utm_campaign=default", TrackingManager.CreateUrl("https://a.test/", null, "code"));
        }

        [Fact]
        public void TheTrialCountsDownFromTheFirstStart()
        {
            // Remaining days are 30 minus the days since the start date: a start 10 days ago
            // leaves 20, and the tray notice reports that number.
            OptionManager.Options.TrialStartDate = DateTime.Today.AddDays(-10);
            TrayNotifierManager.NotifyTrial();
            Assert.Contains("[notice] Remote Desktop Manager: Your trial expires in 20 days. [Buy]", output.ToString());

            // 45 days ago would give minus 15, but the count stops at 0 and the application still
            // counts as a trial.
            OptionManager.Options.TrialStartDate = DateTime.Today.AddDays(-45);
            Assert.Equal(0, RegistrationManager.TrialRemainingDays);
            Assert.True(RegistrationManager.IsTrial);

            // A start date a year in the future would give 395 days, but the count is held at 30.
            OptionManager.Options.TrialStartDate = DateTime.Today.AddDays(365);
            Assert.Equal(30, RegistrationManager.TrialRemainingDays);
        }

        [Fact]
        public void AClickOnTheTrialNoticeOpensTheBuyPage()
        {
            var opened = Path.Combine(home, "opened");
            // A shell script named open, placed first on PATH, writes its arguments to the file
            // opened, so the URL the application asks to open can be read back without launching a
            // browser.
            File.WriteAllText(Path.Combine(home, "open"), "#!/bin/sh\necho \"$*\" > " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(home, "open")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", home + ":" + path);
            var center = NSUserNotificationCenter.DefaultUserNotificationCenter;

            try
            {
                TrayNotifierManager.Initialize();
                // DidActivateNotification is a private instance event field on the default
                // notification center; invoking its delegate with the last delivered notification
                // acts like a user clicking the trial notice that Initialize posted.
                var click = (EventHandler<UNCDidActivateNotificationEventArgs>)typeof(NSUserNotificationCenter).GetField("DidActivateNotification", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(center);
                click(center, new UNCDidActivateNotificationEventArgs(center.DeliveredNotifications.Last()));
                // The URL is opened asynchronously, so the test polls up to 50 times at 100 ms
                // intervals, which is five seconds at most.
                for (var i = 0; i < 50 && !File.Exists(opened); i++) Thread.Sleep(100);

                Assert.StartsWith("https://daldevel.com/remote-desktop-manager/buy?", File.ReadAllText(opened));
            }
            finally
            {
                // PATH is process-wide, so it is restored even if an assertion fails; otherwise
                // later tests would keep finding the script named open.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void TheDevelopmentComputerOverrideWinsOverTheMachineName()
        {
            // Setting the override to True makes the machine a development computer whatever it is
            // named.
            OptionManager.IsDevelopmentComputerOverride = OptionManager.IsDevelopmentComputerOverrideValue.True;
            Assert.True(SystemManager.IsDevelopmentComputer);

            // With Auto, the result is decided only by whether the upper-cased machine name
            // contains DALDEVEL.
            OptionManager.IsDevelopmentComputerOverride = OptionManager.IsDevelopmentComputerOverrideValue.Auto;
            Assert.Equal(Environment.MachineName.ToUpperInvariant().Contains("DALDEVEL"), SystemManager.IsDevelopmentComputer);
        }

        [Fact]
        public void UpdateHistoryRoundTripsWithItsUnknownElements()
        {
            var serializer = new XmlSerializer(typeof(UpdateHistory));
            var history = new UpdateHistory();
            history.ItemList.Add(new UpdateHistoryItem("2026.1", new DateTime(2026, 1, 2, 3, 4, 5)));
            history.ItemList.Add(new UpdateHistoryItem { Version = "2025.9" });
            var writer = new StringWriter();
            serializer.Serialize(writer, history);
            // A Channel element the UpdateHistory type does not declare is spliced in before the
            // closing tag, to check that unknown elements survive deserialization.
            var xml = writer.ToString().Replace("</UpdateHistory>", "<Channel>beta</Channel></UpdateHistory>");

            var read = (UpdateHistory)serializer.Deserialize(new StringReader(xml));

            // The item built with a date reads back the same timestamp; the item built with only a
            // version reads back a null ManagedDate.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), read.Items[0].ManagedDate);
            Assert.Null(read.Items[1].ManagedDate);
            // The extra element is kept as exactly one entry in UnknownProperties, with its text
            // intact.
            Assert.Equal("beta", Assert.Single(read.UnknownProperties).InnerText);
        }
    }
}
