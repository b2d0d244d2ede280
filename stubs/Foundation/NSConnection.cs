// Stand-in for Foundation's NSConnection, NSPort and NSProcessInfo. A connection hands on to
// .NET Remoting's IpcChannel: a registered name is the channel's port name, and its root object is
// published there.
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

namespace Foundation
{
    public class NSPort : NSObject
    {
        public static NSPort Create() => new NSPort();
    }

    public class NSConnection : NSObject
    {
        static readonly object channelLock = new object();
        static bool clientRegistered;

        public NSObject RootObject { get; set; }

        public double ReplyTimeout { get; set; }

        public double RequestTimeout { get; set; }

        public static NSConnection Create(NSPort receivePort, NSPort sendPort) => new NSConnection();

        public bool RegisterName(string name)
        {
            // Objects passed by reference in a request (a dictionary, a callback) need the full filter.
            var server = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var properties = new Hashtable { ["name"] = name, ["portName"] = name };
            ChannelServices.RegisterChannel(new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), server), false);
            RemotingServices.Marshal(RootObject, "root");
            return true;
        }

        // Remoting serves each request on a pool thread already.
        public void RunInNewThread()
        {
        }

        public static T GetRootProxy<T>(string name, string hostName)
        {
            lock (channelLock)
            {
                if (!clientRegistered)
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                    clientRegistered = true;
                }
            }
            return (T)Activator.GetObject(typeof(T), "ipc://" + name + "/root");
        }
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        // The program path comes first, as on macOS.
        public string[] Arguments => Environment.GetCommandLineArgs();
    }
}
