// Stand-in for Xamarin.Mac's ObjCRuntime: selectors name the [Export]ed method that a notice calls,
// and Runtime wraps the native stand-in library's CFData values.
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public struct NativeHandle
    {
        public IntPtr Handle;
    }

    public static class Runtime
    {
        [DllImport("libmacstubs.so")]
        static extern long CFDataGetLength(IntPtr data);

        [DllImport("libmacstubs.so")]
        static extern IntPtr CFDataGetBytePtr(IntPtr data);

        public static NSObject GetNSObject(IntPtr handle)
        {
            var bytes = new byte[CFDataGetLength(handle)];
            Marshal.Copy(CFDataGetBytePtr(handle), bytes, 0, bytes.Length);
            return new NSData(bytes);
        }
    }
}
