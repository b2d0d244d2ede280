// Stand-in for Xamarin.Mac's ObjCRuntime: selectors name the [Export]ed method that a notice calls.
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
}
