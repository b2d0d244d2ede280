// Plays the main application's part for the sandboxed RDP helper: it vends a ModernRDMProtocol,
// starts the helper, drives one session through the helper's proxy, and exits.
using System.Diagnostics;
using Daldevel.RemoteConnections;
using Foundation;

namespace FreeRDPSandboxedExample
{
    /// <summary>
    /// Answers the helper's callbacks for the example. It logs each one, supplies the user name and
    /// password it was built with, answers false to OnVerifyCertificate, and records the latest
    /// cursor id and the moment the helper connects.
    /// </summary>
    class ExampleHost : ModernRDMProtocol
    {
        readonly string username;
        readonly string password;

        public ExampleHost(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Main waits on this event for up to 30 seconds before it asks for the helper's proxy.
        /// </summary>
        public ManualResetEvent ClientConnected { get; } = new ManualResetEvent(false);

        /// <summary>
        /// Holds the id from the most recent OnNewCursor; Main reads the /dev/shm file of that
        /// name, and the id stays 0 if no cursor arrived.
        /// </summary>
        public long CursorId { get; private set; }

        static void Print(string format, params object[] args) => Console.WriteLine("host: " + format, args);

        public override void OnClientConnected()
        {
            Print("OnClientConnected");
            ClientConnected.Set();
        }

        public override bool OnAuthentication(ref string username, ref string password, ref string domain)
        {
            Print("OnAuthentication, answering {0}", this.username);
            // The domain is left as the helper sent it. The answer is true only when the stored
            // password is non-empty: "secret" gives true and "" gives false.
            username = this.username;
            password = this.password;
            return !string.IsNullOrEmpty(password);
        }

        /// <summary>
        /// Gateway credentials are answered with the same user name and password.
        /// </summary>
        public override bool OnGatewayAuthentication(ref string username, ref string password, ref string domain) => OnAuthentication(ref username, ref password, ref domain);

        public override bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message)
        {
            Print("OnGatewayMessage {0}", message);
            return true;
        }

        public override void OnConnectionLost() => Print("OnConnectionLost");

        public override void OnDisconnectionCompleted() => Print("OnDisconnectionCompleted");

        public override void OnJumpMessageReceived(string channelName, string data) => Print("OnJumpMessageReceived {0}", channelName);

        public override void OnError(int code) => Print("OnError {0}", code);

        public override void OnRegionUpdated(int x, int y, int width, int height) => Print("OnRegionUpdated {0},{1} {2}x{3}", x, y, width, height);

        public override void OnDesktopSizeChanged(int width, int height) => Print("OnDesktopSizeChanged {0}x{1}", width, height);

        public override bool OnVerifyCertificate(string subject, string issuer, string fingerprint)
        {
            Print("OnVerifyCertificate {0}", subject);
            return false;
        }

        public override int OnVerifyX509Certificate(string data, string hostname, int port, uint flags)
        {
            Print("OnVerifyX509Certificate {0}:{1}", hostname, port);
            return 0;
        }

        public override void OnServerClipboard(string text) => Print("OnServerClipboard {0}", text);

        public override void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY)
        {
            Print("OnNewCursor {0} {1}x{2}", id, w, h);
            CursorId = id;
        }

        public override void OnFreeCursor(long id) => Print("OnFreeCursor {0}", id);

        public override void OnSetCursor(long id) => Print("OnSetCursor {0}", id);

        public override void OnDefaultCursor() => Print("OnDefaultCursor");

        public override void OnSurfaceCreated(uint csid) => Print("OnSurfaceCreated {0}", csid);
    }

    class Program
    {
        /// <summary>
        /// Arguments: the user name and password that the host answers authentication with.
        /// </summary>
        static int Main(string[] args)
        {
            var host = new ExampleHost(args.Length > 0 ? args[0] : "user", args.Length > 1 ? args[1] : "secret");
            // The GUID ties the two processes together: the host registers under "net.daldevel."
            // plus it, and it looks up the helper under "net.daldevel.rdp." plus the same value.
            var uuid = Guid.NewGuid().ToString();
            var connection = NSConnection.Create(NSPort.Create(), null);
            // Making the host the root object means that a lookup of this name gets a proxy to it.
            connection.RootObject = host;
            connection.RegisterName("net.daldevel." + uuid);

            var helperPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FreeRDPSandboxed.exe");
            // The helper runs under mono and receives the GUID and this process's id; the quotes
            // keep a path that contains spaces as one argument.
            var helper = Process.Start(new ProcessStartInfo("mono", $"\"{helperPath}\" {uuid} {Process.GetCurrentProcess().Id}") { UseShellExecute = false });
            Console.WriteLine("host: started helper {0}", helper.Id);
            // Exits with code 1 if OnClientConnected has not been called within 30 seconds.
            if (!host.ClientConnected.WaitOne(TimeSpan.FromSeconds(30)))
            {
                Console.WriteLine("host: the helper did not connect");
                return 1;
            }

            var rdp = NSConnection.GetRootProxy<IRDPProxy>("net.daldevel.rdp." + uuid, null);
            var settings = new NSMutableDictionary
            {
                ["hostname"] = new NSString("rdp.example.test"),
                ["port"] = new NSString("3389"),
                ["domain"] = new NSString("EXAMPLE"),
                ["width"] = new NSString("1280"),
                ["height"] = new NSString("800"),
            };
            // No username or password keys are sent, so RDPSettings reads them as null.
            rdp.SetSettings(settings);
            var code = rdp.Connect();
            Console.WriteLine("host: connect returned {0} ({1})", code, rdp.GetErrorInfoString(code));
            // Any nonzero code ends the run with exit code 2, before the desktop size is read.
            if (code != 0)
            {
                return 2;
            }
            Console.WriteLine("host: desktop {0}x{1}", rdp.Width, rdp.Height);

            // ReadAllBytes throws if no file exists for that id, and the next line throws if the
            // file holds fewer than 4 bytes.
            var pixels = File.ReadAllBytes(Path.Combine("/dev/shm", host.CursorId.ToString()));
            Console.WriteLine("host: cursor {0} bytes, first pixel {1}", pixels.Length, BitConverter.ToString(pixels, 0, 4));

            rdp.SendKeyboardInput(0, 0x1E);
            rdp.SendMouseInput(0x0800, 10, 20);
            rdp.SendClipboard("copied on the host");
            // Once the session is disconnected, Main exits with 0.
            rdp.Disconnect();
            Console.WriteLine("host: done");
            return 0;
        }
    }
}
