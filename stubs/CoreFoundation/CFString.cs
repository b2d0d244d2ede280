// Stand-in for CoreFoundation's CFString: its handle is a C string that the native stand-in
// library compares keys with.
using System.Runtime.InteropServices;

namespace CoreFoundation
{
    public sealed class CFString : IDisposable
    {
        public CFString(string value)
        {
            Handle = Marshal.StringToHGlobalAnsi(value);
        }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Marshal.FreeHGlobal(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
