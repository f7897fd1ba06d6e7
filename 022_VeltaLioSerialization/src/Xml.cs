/*
 * Converts objects to and from XML strings with either XmlSerializer, which follows public members
 * and System.Xml.Serialization attributes, or DataContractSerializer in the Contract methods.
 * Overloads without an encoding default to Encoding.Unicode and all funnel into one Type-based
 * method per direction. On output the private XmlStringWriter makes the writer report a chosen
 * encoding while the text still builds in a StringBuilder, and on input both readers skip DOCTYPE
 * declarations instead of rejecting them.
 */
namespace VeltaLio.Serialization
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// XML serialization utility.
    /// </summary>
    public class Xml
    {
        public static string Serialize<T>(T obj)
        {
            return Serialize(typeof(T), obj);
        }

        public static string Serialize(Type type, object obj)
        {
            // With Encoding.Unicode the XML declaration written by Serialize names utf-16.
            return Serialize(type, obj, Encoding.Unicode);
        }

        public static string Serialize<T>(T obj, Encoding encoding)
        {
            return Serialize(typeof(T), obj, encoding);
        }

        public static string Serialize(Type type, object obj, Encoding encoding)
        {
            try
            {
                // A plain StringWriter always reports UTF-16; this subclass lets the declaration
                // name the caller's encoding instead.
                XmlStringWriter stringWriter = new XmlStringWriter(encoding);
                var serializer = new XmlSerializer(type);

                var settings = new XmlWriterSettings();
                settings.Encoding = encoding;
                var xmlWriter = XmlWriter.Create(stringWriter, settings);

                serializer.Serialize(xmlWriter, obj);

                // The returned string is ordinary .NET text whatever the encoding; only the
                // declaration's encoding attribute changes, so callers must encode the bytes
                // themselves to match it.
                return stringWriter.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static T Deserialize<T>(string xml)
        {
            var deserialize = Deserialize(typeof(T), xml);
            // Null becomes default(T), so for a value type T the caller gets its zero value.
            return (deserialize != null ? (T)deserialize : default(T));
        }

        public static object Deserialize(Type type, string xml)
        {
            try
            {
                var serializer = new XmlSerializer(type);

                // Ignore skips a DOCTYPE and its entity definitions; the default, Prohibit, would
                // throw when one is present.
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                };

                using (StringReader stringReader = new StringReader(xml))
                using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                {
                    return serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string SerializeContract<T>(T obj)
        {
            // T is inferred here, so this calls the generic overload that takes an encoding, not
            // the Type-based one.
            return SerializeContract(obj, Encoding.Unicode);
        }

        public static string SerializeContract<T>(T obj, Encoding encoding)
        {
            return SerializeContract(typeof(T), obj, encoding);
        }

        public static string SerializeContract(Type type, object obj)
        {
            return SerializeContract(type, obj, Encoding.Unicode);
        }

        public static string SerializeContract(Type type, object obj, Encoding encoding)
        {
            try
            {
                XmlStringWriter stringWriter = new XmlStringWriter(encoding);
                // XmlTextWriter is built without XmlWriterSettings, so the encoding given here is
                // reached only through the writer's Encoding property.
                using (XmlWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    var serializer = new DataContractSerializer(type);
                    serializer.WriteObject(xmlWriter, obj);
                    return stringWriter.ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static T DeserializeContract<T>(string xml)
        {
            var deserialize = DeserializeContract(typeof(T), xml);
            return (deserialize != null ? (T)deserialize : default(T));
        }

        public static object DeserializeContract(Type type, string xml)
        {
            try
            {
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                };

                using (StringReader stringReader = new StringReader(xml))
                using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                {
                    var serializer = new DataContractSerializer(type);
                    return serializer.ReadObject(xmlReader);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// StringWriter that reports a chosen Encoding while still collecting text in memory;
        /// XmlWriter reads this property when it writes the encoding attribute of the declaration,
        /// so passing Encoding.UTF8 yields encoding="utf-8".
        /// </summary>
        private class XmlStringWriter : StringWriter
        {
            private Encoding encoding;

            public XmlStringWriter(Encoding encoding)
                : base(new StringBuilder())
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get
                {
                    return this.encoding;
                }
            }
        }
    }
}
