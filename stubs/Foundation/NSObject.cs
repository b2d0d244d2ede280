// Stand-in for Foundation's NSObject, its registration attributes and NSString.
using System.Reflection;
using AppKit;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    /// <summary>
    /// Objects cross processes by reference, as distributed objects do on macOS.
    /// </summary>
    public class NSObject : MarshalByRefObject
    {
        public NSObject()
        {
        }

        protected NSObject(NativeHandle handle)
        {
        }

        // A vended object lives until its process ends, not for a remoting lease.
        public override object InitializeLifetimeService() => null;

        public virtual string Description => ToString();

        public void InvokeOnMainThread(Action action) => NSApplication.RunOnMainLoop(action);

        internal object PerformSelector(Selector selector, object argument)
        {
            var method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == selector.Name);
            return method.Invoke(this, new[] { argument });
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public NSString(NSData data, NSStringEncoding encoding)
        {
            // The encoding argument is ignored and UTF-8 is always used, while Foundation decodes
            // with the encoding given.
            value = System.Text.Encoding.UTF8.GetString(data.Bytes);
        }

        public static NSString FromData(NSData data, NSStringEncoding encoding) => data == null ? null : new NSString(data, encoding);

        public static implicit operator NSString(string value) => new NSString(value);

        public static implicit operator string(NSString value) => value?.ToString();

        public override string ToString() => value;

        /// <summary>
        /// Only a leading ~ becomes HOME, so ~name turns into HOME followed by name, whereas
        /// Foundation expands ~name to that user's home folder.
        /// </summary>
        public string ExpandTildeInPath() => value.StartsWith("~") ? Environment.GetEnvironmentVariable("HOME") + value.Substring(1) : value;

        public override bool Equals(object obj) => obj is NSString && obj.ToString() == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}
