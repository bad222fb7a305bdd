using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Garviza.Util
{
    /// <summary>
    /// A dictionary that the XmlSerializer can write and read. Every entry keeps the type name of
    /// its key and value, so a value comes back with the type it went in with (a byte stays a byte).
    /// </summary>
    public class SDictionary<K, V> : Dictionary<K, V>, IXmlSerializable
    {
        /// <summary>
        /// Not used: the XmlSerializer takes the layout from ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the entries written by WriteXml.
        /// </summary>
        /// <param name="reader">The reader, on the element of this dictionary.</param>
        public void ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                K key = (K)fromText(reader.GetAttribute("keyType"), reader.GetAttribute("key"));
                string valueType = reader.GetAttribute("type");
                bool noValue = reader.IsEmptyElement;
                string text = reader.ReadElementContentAsString();
                this[key] = (V)fromText(valueType, (valueType == null && noValue) ? null : text);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes each entry as an item element with its key, the type names and the value as text.
        /// </summary>
        /// <param name="writer">The writer, inside the element of this dictionary.</param>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<K, V> kvp in this)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("keyType", kvp.Key.GetType().FullName);
                writer.WriteAttributeString("key", toText(kvp.Key));
                if (kvp.Value != null)
                {
                    writer.WriteAttributeString("type", kvp.Value.GetType().AssemblyQualifiedName);
                    writer.WriteString(toText(kvp.Value));
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The value as culture-independent text; doubles keep every digit.
        /// </summary>
        private static string toText(object value)
        {
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is float)
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of the named type back from its text; null stays null.
        /// </summary>
        private static object fromText(string typeName, string text)
        {
            if (typeName == null || text == null)
            {
                return null;
            }
            Type type = Type.GetType(typeName, true);
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
