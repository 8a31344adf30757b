/*
 * Gives a Dictionary XML support. WriteXml writes each pair as an item element with a key and a
 * value child, and an XmlSerializer for each type fills those children. ReadXml walks the same
 * shape back. The caller's serializer writes the outer element, but ReadXml consumes that
 * element's start and end tags itself.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SGameFirstPass
{
    /// <summary>
    /// A Dictionary that XmlSerializer writes as item/key/value elements and reads back.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader _reader)
        {
            var key_serializer = new XmlSerializer(typeof(TKey));
            var value_serializer = new XmlSerializer(typeof(TValue));
            // An empty outer element has no end tag, so this must be read before Read moves past
            // it; otherwise the final ReadEndElement would find the next sibling.
            bool is_empty = _reader.IsEmptyElement;
            _reader.Read();
            if (is_empty)
            {
                return;
            }

            // MoveToContent skips whitespace and returns Element while another item follows; at
            // the outer end tag it returns EndElement and the loop stops.
            while (_reader.MoveToContent() == XmlNodeType.Element)
            {
                _reader.ReadStartElement("item");
                _reader.ReadStartElement("key");
                var key = (TKey)key_serializer.Deserialize(_reader);
                _reader.ReadEndElement();
                _reader.ReadStartElement("value");
                var value = (TValue)value_serializer.Deserialize(_reader);
                _reader.ReadEndElement();
                _reader.ReadEndElement();
                // The indexer is used rather than Add, so a repeated key keeps its last value
                // instead of throwing.
                this[key] = value;
            }
            _reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter _writer)
        {
            var key_serializer = new XmlSerializer(typeof(TKey));
            var value_serializer = new XmlSerializer(typeof(TValue));
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                _writer.WriteStartElement("item");
                _writer.WriteStartElement("key");
                key_serializer.Serialize(_writer, pair.Key);
                _writer.WriteEndElement();
                _writer.WriteStartElement("value");
                value_serializer.Serialize(_writer, pair.Value);
                _writer.WriteEndElement();
                _writer.WriteEndElement();
            }
        }
    }
}
