// Stand-in for the FreeRDP engine (Daldevel.FreeRDP.Wrapper): no network. A connect reports a
// desktop of the settings' size with one 32x32 cursor; input and clipboard calls are counted.
using System.Runtime.InteropServices;
using Daldevel.RemoteConnections;

namespace Daldevel.FreeRDP.Wrapper
{
    public delegate bool OnAuthentication(ref string username, ref string password, ref string domain);
    public delegate bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message);
    public delegate void OnConnectionLost();
    public delegate void OnJumpMessageReceived(string channelName, string data);
    public delegate void OnDisconnectionCompleted();
    public delegate void OnError(int code);
    public delegate void OnRegionUpdated(int x, int y, int width, int height);
    public delegate void OnDesktopSizeChanged(int width, int height);
    public delegate void OnServerClipboard(string text);
    public delegate bool OnVerifyCertificate(string subject, string issuer, string fingerprint);
    public delegate int OnVerifyX509Certificate(string data, string hostname, int port, uint flags);
    public delegate void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY);
    public delegate long OnFreeCursor(long id);
    public delegate void OnSetCursor(long id);
    public delegate void OnDefaultCursor();
    public delegate void OnSurfaceCreated(uint csid);

    public class RDPSession
    {
        public const int AuthenticationFailed = 0x20009;
        const int CursorSize = 32;

        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly List<long> cursors = new List<long>();
        RDPSettings settings;

        public OnAuthentication OnAuthentication;
        public OnAuthentication OnGatewayAuthentication;
        public OnGatewayMessage OnGatewayMessage;
        public OnConnectionLost OnConnectionLost;
        public OnJumpMessageReceived OnJumpMessageReceived;
        public OnDisconnectionCompleted OnDisconnectionCompleted;
        public OnError OnError;
        public OnRegionUpdated OnRegionUpdated;
        public OnDesktopSizeChanged OnDesktopSizeChanged;
        public OnServerClipboard OnServerClipboard;
        public OnVerifyCertificate OnVerifyCertificate;
        public OnVerifyX509Certificate OnVerifyX509Certificate;
        public OnNewCursor OnNewCursor;
        public OnFreeCursor OnFreeCursor;
        public OnSetCursor OnSetCursor;
        public OnDefaultCursor OnDefaultCursor;
        public OnSurfaceCreated OnSurfaceCreated;

        public bool IPCContainer { get; set; }

        public string IPCContainderID { get; set; }

        public bool Connected { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int InputCount { get; private set; }

        public void SetSettings(RDPSettings settings) => this.settings = settings;

        public void SetValue(string value, string name) => values[name] = value;

        public int Connect()
        {
            string username = settings.Username, password = settings.Password, domain = settings.Domain;
            if ((string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) && !OnAuthentication(ref username, ref password, ref domain))
            {
                Console.WriteLine("RDPSession: authentication refused for {0}:{1}", settings.Hostname, settings.Port);
                return AuthenticationFailed;
            }

            Console.WriteLine("RDPSession: connected to {0}:{1} as {2}\\{3}", settings.Hostname, settings.Port, domain, username);
            Connected = true;
            Width = settings.Width;
            Height = settings.Height;
            OnDesktopSizeChanged(Width, Height);

            var size = CursorSize * CursorSize * 4;
            var bitmap = Marshal.AllocHGlobal(size);
            for (var i = 0; i < size; i++)
            {
                Marshal.WriteByte(bitmap, i, 0xFF);
            }
            var id = bitmap.ToInt64();
            cursors.Add(id);
            OnNewCursor(id, id, 0, 0, CursorSize, CursorSize, 0, 0);
            OnSetCursor(id);
            OnRegionUpdated(0, 0, Width, Height);
            return 0;
        }

        public void Disconnect()
        {
            if (!Connected)
            {
                return;
            }
            foreach (var id in cursors)
            {
                var data = OnFreeCursor(id);
                if (data != 0)
                {
                    Marshal.FreeHGlobal(new IntPtr(data));
                }
            }
            cursors.Clear();
            Connected = false;
            Console.WriteLine("RDPSession: disconnected after {0} input events", InputCount);
            OnDisconnectionCompleted();
        }

        public string GetErrorInfoString(int code) => code == 0 ? "Success" : code == AuthenticationFailed ? "Authentication failed" : "Unknown error";

        public void AddRedirectedDrive(string name, string path) => values["drive:" + name] = path;

        public void SendClipboard(string text) => InputCount++;

        public bool SendFocusInEvent(short toggleStates) => Counted();

        public void SendKeyboardInput(int keyFlags, uint scancode) => InputCount++;

        public void SendMouseInput(int flags, int x, int y) => InputCount++;

        public bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor) => Counted();

        public void SendOnVirtualChannel(string channelName, string data) => InputCount++;

        public bool SendSynchronizeEvent(uint flags) => Counted();

        public void SendUnicodeKeyboardInput(int unicode) => InputCount++;

        public void StartUpdateProcess()
        {
        }

        bool Counted()
        {
            InputCount++;
            return Connected;
        }
    }
}
