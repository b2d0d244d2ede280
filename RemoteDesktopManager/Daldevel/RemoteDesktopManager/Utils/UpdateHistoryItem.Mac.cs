using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Utils
{
    [Obfuscation]
    [Serializable]
    public class UpdateHistoryItem
    {
        /// <summary>
        /// An ISO 8601 style format with a numeric offset, for example 2020-01-02T03:04:05+01:00.
        /// </summary>
        private const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:sszzz";

        public UpdateHistoryItem()
        {
        }

        public UpdateHistoryItem(string version, DateTime date)
        {
            this.Version = version;
            this.ManagedDate = date;
        }

        [XmlIgnore]
        public DateTime? ManagedDate { get; set; }

        /// <summary>
        /// Date is the serialized form of ManagedDate; a null date gives an empty string.
        /// </summary>
        public string Date
        {
            get { return ManagedDate?.ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty; }
            // Empty or unparsable text becomes null, not an error. Writing and parsing use the
            // invariant culture, so any culture reads the same date.
            set { ManagedDate = DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date) ? (DateTime?)date : null; }
        }

        [XmlAnyElement]
        public System.Xml.XmlElement[] UnknownProperties { get; set; }

        public string Version { get; set; }
    }
}
