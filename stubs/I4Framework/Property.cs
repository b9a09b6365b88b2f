// Stand-in for the maker's application framework I4Framework: Serializable.Property, a dictionary read
// from and written to the framework's property files (<root><property key=".." value=".."/>...</root>,
// as update.xml, AppInfo.xml and I4Framework.PermanentData.xml are written).
using System;
using System.Collections.Generic;
using System.Xml;

namespace I4Framework.Serializable
{
    public class Property<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>Adds every property element of the document; a later one of the same key wins.</summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.ReadToFollowing("property"))
            {
                this[(TKey)Convert.ChangeType(reader.GetAttribute("key"), typeof(TKey))] = (TValue)Convert.ChangeType(reader.GetAttribute("value"), typeof(TValue));
            }
        }

        /// <summary>Writes the whole document: the root element and a property element for each pair.</summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("root");
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("key", Convert.ToString(pair.Key));
                writer.WriteAttributeString("value", Convert.ToString(pair.Value));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
