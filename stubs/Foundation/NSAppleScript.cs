// Stand-in for Foundation's NSAppleScript and NSAppleEventDescriptor: AppleScript cannot run here, so
// a script's source is printed and an empty descriptor comes back with no error.
namespace Foundation
{
    public class NSAppleEventDescriptor : NSObject
    {
        public nint NumberOfItems => 0;

        public string StringValue => string.Empty;

        public int Int32Value => 0;

        public NSAppleEventDescriptor DescriptorAtIndex(nint index) => null;
    }

    public class NSAppleScript : NSObject
    {
        readonly string source;

        public NSAppleScript(string source)
        {
            this.source = source;
        }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            Console.WriteLine("NSAppleScript: running");
            Console.WriteLine(source);
            errorInfo = null;
            return new NSAppleEventDescriptor();
        }
    }
}
