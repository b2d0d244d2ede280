// Stand-in for AppKit's NSRunningApplication and NSImage. The current application is this process, and
// its architecture is this process's real CPU type.
using System.Runtime.InteropServices;
using Foundation;

namespace AppKit
{
    public class NSRunningApplication : NSObject
    {
        const long CpuTypeX86_64 = 0x01000007;
        const long CpuTypeArm64 = 0x0100000C;

        public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication();

        public bool Hidden { get; private set; }

        /// <summary>
        /// This process is the only running application of its bundle here.
        /// </summary>
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) =>
            bundleIdentifier == NSBundle.MainBundle.BundleIdentifier ? [CurrentApplication] : [];

        public bool Hide()
        {
            Hidden = true;
            return true;
        }

        public long ExecutableArchitecture => RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? CpuTypeArm64 : CpuTypeX86_64;
    }

    public class NSImage : NSObject
    {
        public System.Drawing.Size Size { get; private set; }

        public static explicit operator NSImage(System.Drawing.Image image) => image == null ? null : new NSImage { Size = image.Size };
    }
}
