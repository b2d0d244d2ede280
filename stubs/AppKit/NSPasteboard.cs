// Stand-in for AppKit's NSPasteboard and NSPasteboardItem: a process-wide store of typed data. An
// item's data provider is asked for its data when the data is read, as when another application
// pastes.
using Foundation;

namespace AppKit
{
    public interface INSPasteboardItemDataProvider
    {
        void ProvideDataForType(NSPasteboard pasteboard, NSPasteboardItem item, string type);

        /// <summary>
        /// This stub never calls it; AppKit calls it once the pasteboard no longer needs the
        /// provider.
        /// </summary>
        void FinishedWithDataProvider(NSPasteboard pasteboard);
    }

    public class NSPasteboardItem : NSObject
    {
        readonly Dictionary<string, NSData> data = new Dictionary<string, NSData>();
        readonly List<string> types = new List<string>();
        INSPasteboardItemDataProvider provider;

        public string[] Types => types.ToArray();

        internal void Declare(string[] newTypes) => types.AddRange(newTypes.Except(types));

        public bool SetDataProviderForTypes(INSPasteboardItemDataProvider dataProvider, string[] providedTypes)
        {
            provider = dataProvider;
            Declare(providedTypes);
            return true;
        }

        public bool SetDataForType(NSData value, string type)
        {
            Declare([type]);
            data[type] = value;
            return true;
        }

        public bool SetStringForType(string value, string type) => SetDataForType(NSData.FromString(value), type);

        public NSData GetDataForType(string type)
        {
            if (!data.ContainsKey(type) && types.Contains(type))
            {
                // Always passes the general pasteboard, whichever pasteboard holds the item;
                // AppKit passes the pasteboard being read.
                provider?.ProvideDataForType(NSPasteboard.GeneralPasteboard, this, type);
            }
            return data.TryGetValue(type, out var value) ? value : null;
        }
    }

    public class NSPasteboard : NSObject
    {
        readonly List<NSPasteboardItem> items = new List<NSPasteboardItem>();
        nint changeCount;

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public string[] Types
        {
            get
            {
                lock (items)
                {
                    return items.SelectMany(item => item.Types).Distinct().ToArray();
                }
            }
        }

        public nint ClearContents()
        {
            lock (items)
            {
                items.Clear();
                return ++changeCount;
            }
        }

        /// <summary>
        /// The owner is ignored, so a declared type read before its data is set gives null; AppKit
        /// asks the owner for that data.
        /// </summary>
        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            var item = new NSPasteboardItem();
            item.Declare(newTypes);
            lock (items)
            {
                items.Clear();
                items.Add(item);
                return ++changeCount;
            }
        }

        public bool WriteObjects(NSPasteboardItem[] objects)
        {
            lock (items)
            {
                items.AddRange(objects);
                changeCount++;
                return true;
            }
        }

        public bool SetDataForType(NSData data, string type) => ItemFor(type)?.SetDataForType(data, type) ?? false;

        public bool SetStringForType(string value, string type) => ItemFor(type)?.SetStringForType(value, type) ?? false;

        public NSData GetDataForType(string type) => ItemFor(type)?.GetDataForType(type);

        public string GetStringForType(string type) => GetDataForType(type)?.ToString();

        NSPasteboardItem ItemFor(string type)
        {
            lock (items)
            {
                return items.FirstOrDefault(item => item.Types.Contains(type));
            }
        }
    }
}
