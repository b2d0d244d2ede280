// Stand-in for Foundation's NSDictionary and NSMutableDictionary: an in-memory map of NSObjects,
// read from and written to XML property-list files.
using System.Xml;
using System.Xml.Linq;

namespace Foundation
{
    public class NSDictionary : NSObject
    {
        protected internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        public int Count => items.Count;

        public NSObject ObjectForKey(NSObject key) => items.TryGetValue(key, out var value) ? value : null;

        public NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public bool ContainsKey(NSString key) => items.ContainsKey(key);

        public NSObject this[string key] => ObjectForKey(new NSString(key));

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
        {
            var dictionary = new NSDictionary();
            dictionary.items[key] = obj;
            return dictionary;
        }

        public static NSDictionary FromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            // A missing file gives null, as in Foundation, but a file whose root holds no dict
            // throws here, where Foundation returns null.
            return (NSDictionary)FromPropertyList(XDocument.Load(reader).Root.Element("dict"));
        }

        static NSObject FromPropertyList(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "dict":
                    var dictionary = new NSDictionary();
                    var elements = element.Elements().ToList();
                    for (var i = 0; i + 1 < elements.Count; i += 2)
                    {
                        dictionary.items[new NSString(elements[i].Value)] = FromPropertyList(elements[i + 1]);
                    }
                    return dictionary;
                case "integer":
                    return NSNumber.FromInt64(long.Parse(element.Value));
                case "true":
                case "false":
                    return NSNumber.FromBoolean(element.Name.LocalName == "true");
                // Every other value type, such as array, real, date or data, is read as an
                // NSString of its text, while Foundation's parser gives NSArray, NSNumber, NSDate
                // or NSData.
                default:
                    return new NSString(element.Value);
            }
        }
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary()
        {
        }

        public NSMutableDictionary(string fileName)
        {
            foreach (var pair in FromFile(fileName).items)
            {
                items[pair.Key] = pair.Value;
            }
        }

        public void Add(NSObject key, NSObject value) => items.Add(key, value);

        public void SetValueForKey(NSObject value, NSString key) => items[key] = value;

        public bool WriteToFile(string path, bool useAuxiliaryFile)
        {
            var document = new XDocument(new XDocumentType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
                new XElement("plist", new XAttribute("version", "1.0"), ToPropertyList(this)));
            var temporary = useAuxiliaryFile ? path + ".tmp" : path;
            try
            {
                document.Save(temporary);
                if (useAuxiliaryFile)
                {
                    File.Delete(path);
                    File.Move(temporary, path);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        static XElement ToPropertyList(NSObject value)
        {
            switch (value)
            {
                case NSDictionary dictionary:
                    return new XElement("dict", dictionary.items.SelectMany(pair => new[] { new XElement("key", pair.Key.ToString()), ToPropertyList(pair.Value) }));
                case NSNumber number when number.IsBoolean:
                    return new XElement(number.BoolValue ? "true" : "false");
                case NSNumber number:
                    return new XElement("integer", number.ToString());
                default:
                    return new XElement("string", value.ToString());
            }
        }

        public new NSObject this[string key]
        {
            get => ObjectForKey(new NSString(key));
            set => items[new NSString(key)] = value;
        }
    }
}
