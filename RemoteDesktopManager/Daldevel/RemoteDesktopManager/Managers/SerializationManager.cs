/*
 * Converts objects to and from XML with XmlSerializer, for both files and strings. Loads take the
 * target type up front, while saves use the value's runtime type, so saving a null value throws.
 * Load failures are swallowed only when silent is set, giving default or null; saves let every
 * error through.
 */
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SerializationManager
    {
        /// <summary>
        /// With silent set, a missing or unreadable file gives the type's default instead of an
        /// error.
        /// </summary>
        public static T LoadObjectFromFile<T>(string fileName, bool silent)
        {
            try
            {
                using var stream = File.OpenRead(fileName);
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception) when (silent)
            {
                return default;
            }
        }

        public static object LoadObjectFromString(string xml, Type type, bool silent, Type[] extraTypes)
        {
            try
            {
                // extraTypes lets the serializer read derived types that the given type doesn't
                // declare; null means none.
                return new XmlSerializer(type, extraTypes ?? Type.EmptyTypes).Deserialize(new StringReader(xml));
            }
            catch (Exception) when (silent)
            {
                return null;
            }
        }

        public static string SaveObjectToString(object value)
        {
            var writer = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(writer, value);
            return writer.ToString();
        }

        public static void SaveObjectToFile(string fileName, object value)
        {
            // File.Create replaces the content of an existing file.
            using var stream = File.Create(fileName);
            new XmlSerializer(value.GetType()).Serialize(stream, value);
        }
    }
}
