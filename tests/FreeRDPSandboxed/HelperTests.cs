/*
 * Checks the sandboxed RDP setup in two ways. Two tests run the example program under mono, look
 * for lines from its host and from the RDPSession stub, and wait for the helper process it starts
 * to end. The other two call an RDPSession's callback fields in this process; RDPProxy fills those
 * fields, so it is built before any callback is called, and a RecordingHost answers them.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Daldevel.FreeRDP.Wrapper;
using Daldevel.RemoteConnections;
using FreeRDPSandboxed;
using Xunit;

namespace Tests.FreeRDPSandboxed
{
    public class HelperTests
    {
        /// <summary>
        /// Reads all output before waiting, since a child that fills the redirected pipe would
        /// block and WaitForExit would never return.
        /// </summary>
        static (string output, int exitCode) RunExample(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "FreeRDPSandboxedExample.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            using var example = Process.Start(info);
            var output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            return (output, example.ExitCode);
        }

        static bool HelperExits(string output)
        {
            // The pid is the line's last word, e.g. "host: started helper 4242" gives 4242; with
            // no such line First throws and the test fails.
            var id = int.Parse(output.Split('\n').First(l => l.StartsWith("host: started helper")).Split(' ').Last());
            // Polls 50 times at 100 ms, about five seconds. A missing /proc entry means the
            // process is gone, and an empty cmdline means it has exited but is not reaped yet;
            // both count as ended.
            for (var i = 0; i < 50; i++)
            {
                if (!File.Exists($"/proc/{id}/cmdline") || File.ReadAllText($"/proc/{id}/cmdline") == "")
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void ExampleRunsOneSessionThroughTheHelperProcess()
        {
            var (output, exitCode) = RunExample("alice", "pw");

            Assert.Equal(0, exitCode);
            Assert.Contains("host: OnClientConnected", output);
            Assert.Contains("RDPSession: connected to rdp.example.test:3389 as EXAMPLE\\alice", output);
            Assert.Contains("host: desktop 1280x800", output);
            // 4096 is 32x32 pixels at 4 bytes each, the stub's one cursor, which it fills with
            // 0xFF.
            Assert.Contains("host: cursor 4096 bytes, first pixel FF-FF-FF-FF", output);
            Assert.Contains("RDPSession: disconnected after 3 input events", output);
            Assert.Contains("host: OnDisconnectionCompleted", output);
            Assert.True(HelperExits(output));
        }

        [Fact]
        public void RefusedAuthenticationEndsTheConnectWithItsError()
        {
            // The escaped quotes pass an empty password, so the stub's Connect asks
            // OnAuthentication; on refusal it returns 0x20009, 131081 in decimal, which
            // GetErrorInfoString names "Authentication failed".
            var (output, exitCode) = RunExample("alice", "\"\"");

            Assert.Equal(2, exitCode);
            Assert.Contains("host: connect returned 131081 (Authentication failed)", output);
            Assert.True(HelperExits(output));
        }

        /// <summary>
        /// Accepts authentication only for domain CORP after rewriting username and password,
        /// records every freed cursor id, and otherwise does nothing or refuses.
        /// </summary>
        class RecordingHost : ModernRDMProtocol
        {
            public List<long> FreedCursors { get; } = new List<long>();

            public override void OnClientConnected() { }
            public override bool OnAuthentication(ref string username, ref string password, ref string domain)
            {
                username = username + "@host";
                password = "from host";
                return domain == "CORP";
            }
            public override bool OnGatewayAuthentication(ref string username, ref string password, ref string domain) => false;
            public override bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message) => false;
            public override void OnConnectionLost() { }
            public override void OnDisconnectionCompleted() { }
            public override void OnJumpMessageReceived(string channelName, string data) { }
            public override void OnError(int code) { }
            public override void OnRegionUpdated(int x, int y, int width, int height) { }
            public override void OnDesktopSizeChanged(int width, int height) { }
            public override bool OnVerifyCertificate(string subject, string issuer, string fingerprint) => false;
            public override int OnVerifyX509Certificate(string data, string hostname, int port, uint flags) => 0;
            public override void OnServerClipboard(string text) { }
            public override void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY) { }
            public override void OnFreeCursor(long id) => FreedCursors.Add(id);
            public override void OnSetCursor(long id) { }
            public override void OnDefaultCursor() { }
            public override void OnSurfaceCreated(uint csid) { }
        }

        [Fact]
        public void CursorBuffersAreKeptPerIdAndReleasedOnce()
        {
            var session = new RDPSession();
            var host = new RecordingHost();
            _ = new RDPProxy(session, new RDMProxyImplementation(host));
            var pixels = Marshal.AllocHGlobal(2 * 2 * 4);
            Marshal.Copy(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, 0, pixels, 16);
            // Adding the process id keeps the /dev/shm name apart between overlapping test runs.
            var id = 900000000L + Process.GetCurrentProcess().Id;

            session.OnNewCursor(id, pixels.ToInt64(), 0, 0, 2, 2, 0, 0);
            var shared = File.ReadAllBytes("/dev/shm/" + id);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, shared);
            // The first free must return the original pixel pointer and remove the shared file; a
            // repeat free and an unknown id give 0, yet all three calls must reach the host.
            Assert.Equal(pixels.ToInt64(), session.OnFreeCursor(id));
            Assert.False(File.Exists("/dev/shm/" + id));
            Assert.Equal(0, session.OnFreeCursor(id));
            Assert.Equal(0, session.OnFreeCursor(12345));
            Assert.Equal(new[] { id, id, 12345L }, host.FreedCursors);
            // RDPSession's Disconnect frees a nonzero returned pointer, but no Disconnect runs
            // here, so the test frees its own buffer.
            Marshal.FreeHGlobal(pixels);
        }

        [Fact]
        public void AuthenticationAnswersAreRelayedBothWays()
        {
            var session = new RDPSession();
            _ = new RDPProxy(session, new RDMProxyImplementation(new RecordingHost()));
            string username = "bob", password = "", domain = "CORP";

            // The host's new username and password must come back through the proxy into these ref
            // variables; with domain OTHER the host refuses.
            Assert.True(session.OnAuthentication(ref username, ref password, ref domain));
            Assert.Equal("bob@host", username);
            Assert.Equal("from host", password);

            domain = "OTHER";
            Assert.False(session.OnAuthentication(ref username, ref password, ref domain));
        }
    }
}
