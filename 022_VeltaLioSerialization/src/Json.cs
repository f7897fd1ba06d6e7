/*
 * Converts objects to and from JSON text in two ways: the Contract methods use
 * DataContractJsonSerializer and honour data contract attributes, while the others delegate to
 * Newtonsoft Json.NET with default settings. Each generic overload passes typeof(T) to the
 * matching Type-based overload and casts the result back, and the two sides are meant to be used
 * as pairs, since contract output is not guaranteed to read back through Json.NET or the reverse.
 */
namespace VeltaLio.Serialization
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    public static class Json
    {
        public static string SerializeContract<T>(T obj)
        {
            return SerializeContract(typeof(T), obj);
        }

        public static string SerializeContract(Type type, object obj)
        {
            try
            {
                string result;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (StreamReader streamReader = new StreamReader(memoryStream))
                    {
                        var serializer = new DataContractJsonSerializer(type);
                        // The serializer writes UTF-8 bytes and leaves the stream position at the
                        // end of what it wrote.
                        serializer.WriteObject(memoryStream, obj);

                        // Rewinding is required: without it ReadToEnd starts at the end of the
                        // stream and returns an empty string.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        result = streamReader.ReadToEnd();
                    }
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static T DeserializeContract<T>(string json)
        {
            var deserialize = DeserializeContract(typeof(T), json);
            // A null result, such as from JSON null, becomes default(T), so a value type gets its
            // zero value instead of a null unboxing exception; a result of another type still
            // fails the cast.
            return (deserialize != null ? (T)deserialize : default(T));
        }

        public static object DeserializeContract(Type type, string json)
        {
            try
            {
                object result;
                // The text is turned into UTF-16 little-endian bytes, and the serializer reads the
                // JSON from those bytes.
                using (MemoryStream memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    memoryStream.Position = 0;
                    var serializer = new DataContractJsonSerializer(type);
                    result = serializer.ReadObject(memoryStream);
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string Serialize<T>(T obj)
        {
            return Serialize(typeof(T), obj);
        }

        public static string Serialize(Type type, object obj)
        {
            try
            {
                // Json.NET picks property names and formats from the object's runtime type and its
                // Json.NET attributes.
                return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static T Deserialize<T>(string json)
        {
            var deserialize = Deserialize(typeof(T), json);
            return (deserialize != null ? (T)deserialize : default(T));
        }

        public static object Deserialize(Type type, string json)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject(json, type);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
