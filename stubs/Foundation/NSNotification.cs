// Stand-in for Foundation's NSNotification and NSNotificationCenter: posting calls each observer's
// [Export]ed selector on the main loop.
using ObjCRuntime;

namespace Foundation
{
    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSDictionary userInfo)
        {
            Name = name;
            UserInfo = userInfo;
        }

        public string Name { get; }

        public NSDictionary UserInfo { get; }
    }

    public class NSNotificationCenter : NSObject
    {
        readonly List<(NSObject observer, Selector selector, string name)> observers = new List<(NSObject, Selector, string)>();

        internal event Action<string> ObserverAdded;

        public void AddObserver(NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
        {
            lock (observers)
            {
                // anObject is not stored, so posts are never filtered by sender as Foundation
                // does.
                observers.Add((observer, aSelector, aName?.ToString()));
            }
            ObserverAdded?.Invoke(aName?.ToString());
        }

        public void PostNotification(NSNotification notification)
        {
            // Observers run later on the main loop, while Foundation's PostNotification calls them
            // synchronously on the posting thread before returning.
            InvokeOnMainThread(() =>
            {
                List<(NSObject observer, Selector selector, string name)> matching;
                lock (observers)
                {
                    matching = observers.Where(o => o.name == null || o.name == notification.Name).ToList();
                }
                foreach (var (observer, selector, _) in matching)
                {
                    observer.PerformSelector(selector, notification);
                }
            });
        }
    }
}
