// Stand-in for Foundation's NSDictionary and NSMutableDictionary: an in-memory map of NSObjects.
namespace Foundation
{
    public class NSDictionary : NSObject
    {
        protected readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        public int Count => items.Count;

        public NSObject ObjectForKey(NSObject key) => items.TryGetValue(key, out var value) ? value : null;

        public NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public bool ContainsKey(NSString key) => items.ContainsKey(key);

        public NSObject this[string key] => ObjectForKey(new NSString(key));
    }

    public class NSMutableDictionary : NSDictionary
    {
        public new NSObject this[string key]
        {
            get => ObjectForKey(new NSString(key));
            set => items[new NSString(key)] = value;
        }
    }
}
