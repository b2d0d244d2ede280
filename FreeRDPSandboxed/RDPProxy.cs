/*
 * Bridges an RDPSession to another process. The exported members let remote callers drive the
 * session (settings, connection, input, clipboard, virtual channels). The constructor routes the
 * session events it sets to the matching methods of the RDMProxyImplementation. Most members are
 * one-line passthroughs. Cursor images are the exception: each new cursor's pixels are copied into
 * a shared memory buffer named after the cursor ID, and that buffer is kept in a dictionary until
 * the cursor is freed.
 */
using Daldevel.FreeRDP.Wrapper;
using Daldevel.RemoteConnections;
using Foundation;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FreeRDPSandboxed
{
	public class RDPProxy : NSObject, IRDPProxy
	{
        private readonly RDPSession rdpSession;
        private readonly RDMProxyImplementation rdmProxy;
        /// <summary>
        /// Maps cursor ID to its shared buffer and its native data pointer, so OnFreeCursor can
        /// release the buffer and hand the pointer back to the session.
        /// </summary>
        private readonly Dictionary<long, RDPCursor> cursors = new Dictionary<long, RDPCursor>();

        public RDPProxy(RDPSession rdpSession, RDMProxyImplementation rdmProxy)
        {
            this.rdpSession = rdpSession;
            this.rdmProxy = rdmProxy;

            // Each assignment replaces whatever handler the session already had for that event, so
            // this proxy becomes the single receiver for all the events set here.
            this.rdpSession.OnAuthentication = new OnAuthentication(AuthenticateCallback);
            this.rdpSession.OnGatewayAuthentication = new OnAuthentication(GatewayAuthenticateCallback);
            this.rdpSession.OnGatewayMessage = new OnGatewayMessage(GatewayMessageCallback);
            this.rdpSession.OnConnectionLost = new OnConnectionLost(ConnectionLostCallback);
            this.rdpSession.OnJumpMessageReceived = new OnJumpMessageReceived(JumpMessageReceivedCallback);

            this.rdpSession.OnDisconnectionCompleted = new OnDisconnectionCompleted(DisconnectionCompletedCallback);
            this.rdpSession.OnError = new OnError(OnErrorCallback);

            this.rdpSession.OnRegionUpdated = new OnRegionUpdated(RegionUpdatedCallback);
            this.rdpSession.OnDesktopSizeChanged = new OnDesktopSizeChanged(DesktopSizeChangedCallback);
            this.rdpSession.OnServerClipboard = new OnServerClipboard(ClipboardUpdateCallback);

            this.rdpSession.OnVerifyCertificate = new OnVerifyCertificate(VerifyCertificateCallback);
            this.rdpSession.OnVerifyX509Certificate = new OnVerifyX509Certificate(VerifyX509CertificateCallback);

            this.rdpSession.OnNewCursor = new OnNewCursor(OnNewCursor);
            this.rdpSession.OnFreeCursor = new OnFreeCursor(OnFreeCursor);
            this.rdpSession.OnSetCursor = new OnSetCursor(OnSetCursor);
            this.rdpSession.OnDefaultCursor = new OnDefaultCursor(OnDefaultCursor);

            this.rdpSession.OnSurfaceCreated = new OnSurfaceCreated(OnSurfaceCreated);
        }

        /// <summary>
        /// Export names set the Objective-C selectors that remote callers must use through the
        /// connection, so changing one breaks callers that use the old selector.
        /// </summary>
        [Export("connected")]
		public bool Connected
		{
			get
			{
				return rdpSession.Connected;
			}
		}

		[Export("height")]
		public int Height
		{
			get
			{
				return rdpSession.Height;
			}
		}

		[Export("width")]
		public int Width
		{
			get
			{
				return rdpSession.Width;
			}
		}

		[Export("addRedirectedDriveWithName:withPath:")]
		public void AddRedirectedDrive(string name, string path)
		{
			rdpSession.AddRedirectedDrive(name, path);
		}

		[Export("connect")]
		public int Connect()
		{
			return rdpSession.Connect();
		}

		[Export("disconnect")]
		public void Disconnect()
		{
			rdpSession.Disconnect();
		}

		[Export("getErrorInfoString:")]
		public string GetErrorInfoString(int code)
		{
			return rdpSession.GetErrorInfoString(code);
		}

		[Export("sendClipboardText:")]
		public void SendClipboard(string text)
		{
			rdpSession.SendClipboard(text);
		}

		[Export("sendFocusInEventWithToggleStates:")]
		public bool SendFocusInEvent(short toggleStates)
		{
			return rdpSession.SendFocusInEvent(toggleStates);
		}

		[Export("sendKeyboardInputWithKeyFlags:withScancode:")]
		public void SendKeyboardInput(int keyFlags, UInt32 scancode)
		{
			rdpSession.SendKeyboardInput(keyFlags, scancode);
		}

		[Export("sendMouseInputWithFlags:withX:withY:")]
		public void SendMouseInput(int flags, int x, int y)
		{
			rdpSession.SendMouseInput(flags, x, y);
		}

		[Export("sendMonitorLayoutWithWidth:withHeight:withDesktopScaleFactor:withDeviceScaleFactor:")]
		public bool SendMonitorLayout(UInt32 width, UInt32 height, UInt32 desktopScaleFactor, UInt32 deviceScaleFactor)
		{
			return rdpSession.SendMonitorLayout(width, height, desktopScaleFactor, deviceScaleFactor);
		}

		[Export("sendOnVirtualChannelWithChannelName:withData:")]
		public void SendOnVirtualChannel(string channelName, string data)
		{
			rdpSession.SendOnVirtualChannel(channelName, data);
		}

		[Export("sendSynchronizeEventWithFlags:")]
		public bool SendSynchronizeEvent(UInt32 flags)
		{
			return rdpSession.SendSynchronizeEvent(flags);
		}

		[Export("sendUnicodeKeyboardInputWithUnicode:")]
		public void SendUnicodeKeyboardInput(int unicode)
		{
			rdpSession.SendUnicodeKeyboardInput(unicode);
		}

		[Export("setSettings:")]
		public void SetSettings(NSMutableDictionary settings)
		{
			// The raw dictionary from the remote caller is wrapped in RDPSettings before the
			// session sees it.
			rdpSession.SetSettings(new RDPSettings(settings));
		}

		[Export("setValue:forName:")]
		public void SetValue(string value, string name)
		{
			rdpSession.SetValue(value, name);
		}

		[Export("startUpdateProcess")]
		public void StartUpdateProcess()
		{
			rdpSession.StartUpdateProcess();
		}

		#region Callback

        /// <summary>
        /// The ref parameters let the other side fill in or change the credentials; the bool result
        /// goes back to the session unchanged.
        /// </summary>
        private bool AuthenticateCallback(ref String username, ref String password, ref String domain)
        {
            return rdmProxy.OnAuthentication(ref username, ref password, ref domain);
        }

        private bool GatewayAuthenticateCallback(ref String username, ref String password, ref String domain)
        {
            return rdmProxy.OnGatewayAuthentication(ref username, ref password, ref domain);
        }

        private bool GatewayMessageCallback(uint type, bool displayMandatory, bool consentMandatory, String message)
        {
            return rdmProxy.OnGatewayMessage(type, displayMandatory, consentMandatory, message);
        }

        private void ConnectionLostCallback()
        {
            rdmProxy.OnConnectionLost();
        }

        private void DisconnectionCompletedCallback()
        {
            rdmProxy.OnDisconnectionCompleted();
        }

        private void JumpMessageReceivedCallback(String channelName, String data)
        {
            rdmProxy.OnJumpMessageReceived(channelName, data);
        }

        private void OnErrorCallback(int code)
        {
            rdmProxy.OnError(code);
        }

        private void RegionUpdatedCallback(int x, int y, int width, int height)
        {
            rdmProxy.OnRegionUpdated(x, y, width, height);
        }

        private void DesktopSizeChangedCallback(int width, int height)
        {
            rdmProxy.OnDesktopSizeChanged(width, height);
        }

        private bool VerifyCertificateCallback(String subject, String issuer, String fingerprint)
        {
            return rdmProxy.OnVerifyCertificate(subject, issuer, fingerprint);
        }

        /// <summary>
        /// The int verdict from the other side is returned to the session as is; this method does
        /// not interpret it.
        /// </summary>
        private int VerifyX509CertificateCallback(String data, String hostname, int port, UInt32 flags)
        {
            return rdmProxy.OnVerifyX509Certificate(data, hostname, port, flags);

        }

        private void ClipboardUpdateCallback(String text)
        {
            rdmProxy.OnServerClipboard(text);
        }

        /// <summary>
        /// Copies the cursor image into shared memory before telling the other side, so the pixels
        /// are already in place when OnNewCursor arrives there.
        /// </summary>
        private void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY)
        {
            // The size counts 4 bytes per pixel: a 32x32 cursor gives 32*32*4 = 4096 bytes.
            int size = (int)(w * h) * 4;
            byte[] bufferData = new byte[size];

            // The buffer's name is the cursor ID in decimal text, for example id 7 gives "7".
            IMemoryBuffer memory = SharedMemoryBuffer.NewInstanceCreate(id.ToString(), size);

            // Copies in two steps, native pointer to managed array and then array to shared
            // buffer, because Marshal.Copy has no pointer-to-pointer overload.
            Marshal.Copy(new IntPtr(data), bufferData, 0, size);
            Marshal.Copy(bufferData, 0, memory.Handle, size);

            var cursor = new RDPCursor()
            {
                buffer = memory,
                data = data,
            };

            // The original native pointer is stored alongside the buffer, so OnFreeCursor can
            // return it to the session.
            cursors[id] = cursor;

            rdmProxy.OnNewCursor(id, data, x, y, w, h, hotX, hotY);
        }

        /// <summary>
        /// Notifies the other side first, then disposes the shared buffer and returns the stored
        /// native data pointer; for an id with no entry it returns 0.
        /// </summary>
        private long OnFreeCursor(long id)
        {
            long data = 0;
            rdmProxy.OnFreeCursor(id);

            RDPCursor cursor;
            if (cursors.ContainsKey(id))
            {
                cursor = cursors[id];
                cursor.buffer.Dispose();

                data = cursor.data;
                cursors.Remove(id);
            }

            return data;
        }

        private void OnSetCursor(long id)
        {
            rdmProxy.OnSetCursor(id);
        }

        private void OnDefaultCursor()
        {
            rdmProxy.OnDefaultCursor();
        }

        /// <summary>
        /// Passes the surface ID through unchanged; no surface state is kept on this side.
        /// </summary>
        private void OnSurfaceCreated(uint csid)
        {
            rdmProxy.OnSurfaceCreated(csid);
        }

        #endregion
    }
}
