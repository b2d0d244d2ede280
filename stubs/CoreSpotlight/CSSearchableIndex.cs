// Stand-in for CoreSpotlight: the index keeps the items it is given, by identifier, and prints their
// titles.
using Foundation;

namespace CoreSpotlight
{
    public class CSSearchableItemAttributeSet : NSObject
    {
        public string Title { get; set; }

        public string ContentDescription { get; set; }
    }

    public class CSSearchableItem : NSObject
    {
        public CSSearchableItem(string uniqueIdentifier, string domainIdentifier, CSSearchableItemAttributeSet attributeSet)
        {
            UniqueIdentifier = uniqueIdentifier;
            DomainIdentifier = domainIdentifier;
            AttributeSet = attributeSet;
        }

        public string UniqueIdentifier { get; }

        public string DomainIdentifier { get; }

        public CSSearchableItemAttributeSet AttributeSet { get; }

        public NSDate ExpirationDate { get; set; }
    }

    public class CSSearchableIndex : NSObject
    {
        readonly Dictionary<string, CSSearchableItem> items = new Dictionary<string, CSSearchableItem>();

        public static CSSearchableIndex DefaultSearchableIndex { get; } = new CSSearchableIndex();

        /// <summary>
        /// Foundation's CSSearchableIndex offers no way to read indexed items back; this stub adds
        /// Items to list them.
        /// </summary>
        public CSSearchableItem[] Items
        {
            get
            {
                lock (items)
                {
                    return items.Values.ToArray();
                }
            }
        }

        public void Index(CSSearchableItem[] searchableItems, Action<NSError> completionHandler)
        {
            lock (items)
            {
                foreach (var item in searchableItems)
                {
                    items[item.UniqueIdentifier] = item;
                }
            }
            Console.WriteLine("[spotlight] indexed: " + string.Join(", ", searchableItems.Select(i => i.AttributeSet.Title)));
            // The handler runs at once on the calling thread with no error, while CoreSpotlight
            // calls it later, asynchronously.
            completionHandler?.Invoke(null);
        }

        public void DeleteAll(Action<NSError> completionHandler)
        {
            lock (items)
            {
                items.Clear();
            }
            completionHandler?.Invoke(null);
        }

        public Task DeleteWithDomainAsync(string[] domainIdentifiers)
        {
            lock (items)
            {
                foreach (var item in items.Values.Where(i => domainIdentifiers.Contains(i.DomainIdentifier)).ToList())
                {
                    items.Remove(item.UniqueIdentifier);
                }
            }
            return Task.CompletedTask;
        }
    }
}
