/*
 * A list of update history entries that can be saved as XML. Items is the serialized view of
 * ItemList, and setting it replaces the list's contents. Unknown elements go into
 * UnknownProperties, so they are kept when the file is written back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Utils
{
    [Obfuscation]
    [Serializable]
    public class UpdateHistory
    {
        [XmlIgnore]
        public List<UpdateHistoryItem> ItemList = new List<UpdateHistoryItem>();

        [XmlArrayItem(typeof(UpdateHistoryItem))]
        public UpdateHistoryItem[] Items
        {
            get
            {
                return ItemList.ToArray();
            }
            set
            {
                ItemList.Clear();
                ItemList.AddRange(value);
            }
        }

        [XmlAnyElement]
        public System.Xml.XmlElement[] UnknownProperties { get; set; }
    }
}
