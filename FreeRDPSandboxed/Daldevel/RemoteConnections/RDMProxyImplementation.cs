/*
 * Wraps the main application's ModernRDMProtocol object so the helper's session code has one fixed
 * set of calls to make. Each method forwards its arguments unchanged to the callback of the same
 * name and returns that callback's result.
 */
namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// The helper's handle on the main application's proxy; every call goes across to it.
    /// </summary>
    public class RDMProxyImplementation
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so an instance serves one
        /// main-application object for its whole life.
        /// </summary>
        readonly ModernRDMProtocol proxy;

        public RDMProxyImplementation(ModernRDMProtocol proxy)
        {
            this.proxy = proxy;
        }

        public void OnClientConnected() => proxy.OnClientConnected();

        /// <summary>
        /// The ref arguments go through to the callback and come back with whatever it wrote, so
        /// the helper sees the credentials the main application supplied; the bool is its answer.
        /// </summary>
        public bool OnAuthentication(ref string username, ref string password, ref string domain) => proxy.OnAuthentication(ref username, ref password, ref domain);

        public bool OnGatewayAuthentication(ref string username, ref string password, ref string domain) => proxy.OnGatewayAuthentication(ref username, ref password, ref domain);

        public bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message) => proxy.OnGatewayMessage(type, displayMandatory, consentMandatory, message);

        public void OnConnectionLost() => proxy.OnConnectionLost();

        public void OnDisconnectionCompleted() => proxy.OnDisconnectionCompleted();

        public void OnJumpMessageReceived(string channelName, string data) => proxy.OnJumpMessageReceived(channelName, data);

        public void OnError(int code) => proxy.OnError(code);

        public void OnRegionUpdated(int x, int y, int width, int height) => proxy.OnRegionUpdated(x, y, width, height);

        public void OnDesktopSizeChanged(int width, int height) => proxy.OnDesktopSizeChanged(width, height);

        public bool OnVerifyCertificate(string subject, string issuer, string fingerprint) => proxy.OnVerifyCertificate(subject, issuer, fingerprint);

        /// <summary>
        /// The int comes back exactly as the main application returns it; the example host returns
        /// 0.
        /// </summary>
        public int OnVerifyX509Certificate(string data, string hostname, int port, uint flags) => proxy.OnVerifyX509Certificate(data, hostname, port, flags);

        public void OnServerClipboard(string text) => proxy.OnServerClipboard(text);

        public void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY) => proxy.OnNewCursor(id, data, x, y, w, h, hotX, hotY);

        public void OnFreeCursor(long id) => proxy.OnFreeCursor(id);

        public void OnSetCursor(long id) => proxy.OnSetCursor(id);

        public void OnDefaultCursor() => proxy.OnDefaultCursor();

        public void OnSurfaceCreated(uint csid) => proxy.OnSurfaceCreated(csid);
    }
}
