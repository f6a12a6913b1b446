/*
 * Extends Dictionary so that XmlSerializer can store it. WriteXml writes each entry as a key
 * element followed by a value element, with no wrapper per pair, each produced by an XmlSerializer
 * for its type. ReadXml reads those elements back in pairs until the closing tag, so it depends on
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRIRORA.AudioServer.AccessControl
{
    [System.Xml.Serialization.XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
        {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        public SerializableDictionary(int capacity) : base(capacity)
        {
        }

        public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
        {
        }

        /// <summary>
        /// Returning null is what IXmlSerializable expects when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Reads key and value elements in pairs until the dictionary's end tag. If the key or
        /// value fails with InvalidOperationException, that pair is dropped and reading goes on, so
        /// the rest of the file still loads. A duplicate key makes Add throw, and that is not
        /// caught.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty element such as <dictionary/> has no end tag, so after the reader steps
            // past it the method returns without calling ReadEndElement.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();

            // do not do anything if we got an empty element
            if (wasEmpty)
            {
                return;
            }

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                TKey key = default(TKey);
                TValue value = default(TValue);
                var isBroke = false;
                var problem = string.Empty;

                try
                {
                    key = (TKey)keySerializer.Deserialize(reader);
                }
                catch (InvalidOperationException exception)
                {
                    isBroke = true;
                    problem = string.Concat("Error de-serialising key exception: ",
                        exception.InnerException != null ? exception.InnerException.Message : exception.Message);
                }

                try
                {
                    value = (TValue)valueSerializer.Deserialize(reader);
                }
                catch (InvalidOperationException exception)
                {
                    isBroke = true;
                    problem = string.Concat("Error de-serialising value exception: ",
                        exception.InnerException != null ? exception.InnerException.Message : exception.Message);
                }

                if (!isBroke)
                {
                    Add(key, value);
                }

                // Skips whitespace and comments, so the loop test sees the next key element or the
                // end tag.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes entries in the dictionary's enumeration order. The surrounding element is written
        /// by the serializer that calls this method.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (var key in Keys)
            {
                keySerializer.Serialize(writer, key);

                var value = this[key];
                valueSerializer.Serialize(writer, value);
            }
        }
    }
}
