/*
 * Runs the sandboxed side of an RDP session over Cocoa distributed objects. At launch it reads an
 * ID string and a process ID from the command line, looks up a remote root object registered under
 * a name built from that ID, and publishes an RDPProxy for its own RDPSession under a second name
 * built from the same ID. It then watches workspace terminations, and when the process with the
 * stored ID ends, it disconnects the session and quits.
 */
using System;

using AppKit;
using Foundation;
using Daldevel.FreeRDP.Wrapper;
using ObjCRuntime;
using Daldevel.RemoteConnections;


namespace FreeRDPSandboxed
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        readonly RDPSession session = new RDPSession();

        /// <summary>
        /// Process ID taken from the second argument and compared in AppTerminated; it stays 0 when
        /// no arguments are given.
        /// </summary>
        int processID;

        // Proxy
        RDPProxy rdpProxy;
        NSConnection server;

        public override void DidFinishLaunching(NSNotification notification)
        {
            String[] ar = NSProcessInfo.ProcessInfo.Arguments;
            String UUID = string.Empty;

            NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(this, new Selector("appTerminated:"), new NSString("NSWorkspaceDidTerminateApplicationNotification"), null);

            if (ar.Length > 1)
            {
                UUID = ar[1];
                // Both connection names below embed UUID, so the other process must use the same
                // value; with no arguments UUID stays empty.
                this.processID = Int32.Parse(ar[2]);
            }

            session.IPCContainer = true;
            session.IPCContainderID = UUID;

            ModernRDMProtocol modernProxy = NSConnection.GetRootProxy<ModernRDMProtocol>(String.Format("net.daldevel.{0}", UUID), null);
            RDMProxyImplementation rdmProxy = new RDMProxyImplementation(modernProxy);

            server = NSConnection.Create(NSPort.Create(), null);
            rdpProxy = new RDPProxy(session, rdmProxy);

            server.RootObject = rdpProxy;
            server.RegisterName(String.Format("net.daldevel.rdp.{0}", UUID));
            server.ReplyTimeout = 5.0;
            server.RequestTimeout = 5.0;
            // RunInNewThread serves incoming calls on a separate thread, so RDPProxy members can
            // run off the main thread.
            server.RunInNewThread();

            // Runs after the server name is registered, so the other side can look up this
            // process's proxy by then.
            rdmProxy.OnClientConnected();
        }

        [Export("appTerminated:")]
        void AppTerminated(NSNotification note)
        {
            // Every application termination in the workspace arrives here; only the one matching
            // processID ends this app.
            int processIDTerminated = Int32.Parse(note.UserInfo.ObjectForKey(new NSString("NSApplicationProcessIdentifier")).ToString());
            if (processIDTerminated != this.processID)
            {
                return;
            }

            if (session != null)
            {
                session.Disconnect();
            }
            NSApplication.SharedApplication.Terminate(null);
        }
    }
}
