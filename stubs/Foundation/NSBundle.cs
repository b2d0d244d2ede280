// Stand-in for Foundation's NSBundle: the main bundle is the entry assembly's folder, and its info
// dictionary is the Info.plist there.
using System.Reflection;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        NSDictionary infoDictionary;

        public static NSBundle MainBundle { get; } = new NSBundle();

        public string BundlePath => Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

        public NSDictionary InfoDictionary => infoDictionary ??= NSDictionary.FromFile(Path.Combine(BundlePath, "Info.plist")) ?? new NSDictionary();

        public string BundleIdentifier => ObjectForInfoDictionary("CFBundleIdentifier")?.ToString();

        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary[key];
    }
}
