/*
 * Defines the callbacks the helper raises on the main application during a session. The main
 * application subclasses it and vends an instance as the root object of an NSConnection, and the
 * helper reaches it through RDMProxyImplementation. The bool and int results carry the main
 * application's answers back, and the ref parameters of the authentication calls let it fill in
 * credentials.
 */
using Foundation;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// The main application's side of a sandboxed RDP session: the helper reports its state and
    /// asks for credentials and certificate decisions through these calls.
    /// </summary>
    public abstract class ModernRDMProtocol : NSObject
    {
        public abstract void OnClientConnected();

        public abstract bool OnAuthentication(ref string username, ref string password, ref string domain);

        public abstract bool OnGatewayAuthentication(ref string username, ref string password, ref string domain);

        public abstract bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message);

        public abstract void OnConnectionLost();

        public abstract void OnDisconnectionCompleted();

        public abstract void OnJumpMessageReceived(string channelName, string data);

        public abstract void OnError(int code);

        public abstract void OnRegionUpdated(int x, int y, int width, int height);

        public abstract void OnDesktopSizeChanged(int width, int height);

        public abstract bool OnVerifyCertificate(string subject, string issuer, string fingerprint);

        public abstract int OnVerifyX509Certificate(string data, string hostname, int port, uint flags);

        public abstract void OnServerClipboard(string text);

        /// <summary>
        /// The example host reads the cursor's pixels from the file under /dev/shm that is named by
        /// this id.
        /// </summary>
        public abstract void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY);

        public abstract void OnFreeCursor(long id);

        public abstract void OnSetCursor(long id);

        public abstract void OnDefaultCursor();

        public abstract void OnSurfaceCreated(uint csid);
    }
}
