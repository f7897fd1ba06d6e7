namespace VeltaLio.Auth
{
    /// <summary>
    /// Authentication message content encoding
    /// </summary>
    public abstract class AuthMessageEncoding
    {
        public const string JSON = "text/json";
        public const string XML = "text/xml";
        public const string BINARY = "application/binary";

        public abstract T Deserialize<T>(byte[] payload);

        public abstract byte[] Serialize(object obj);

        protected AuthMessageEncoding(string encoding)
        {
            this.Encoding = encoding;
        }

        /// <summary>
        /// Only the JSON content type yields an encoder; XML, BINARY or any other string returns
        /// null, so callers must check for null.
        /// </summary>
        public static AuthMessageEncoding Create(string encoding)
        {
            AuthMessageEncoding encoder = null;

            // Ordinal, case-sensitive comparison: "TEXT/JSON" returns null.
            if (encoding == AuthMessageEncoding.JSON)
            {
                encoder = new JsonEncoding();
            }

            return encoder;
        }

        public string Encoding
        {
            get; private set;
        }
    }

    /// <summary>
    /// JSON authentication message encoding
    /// </summary>
    internal class JsonEncoding : AuthMessageEncoding
    {
        public JsonEncoding() : base(JSON) { }

        /// <summary>
        /// Deserialize JSON into object
        /// </summary>
        /// <typeparam name="T">type of object</typeparam>
        /// <param name="payload">payload data</param>
        /// <returns>new deserialized object</returns>
        public override T Deserialize<T>(byte[] payload)
        {
            // ASCII decoding turns each byte above 0x7F into '?', so non-ASCII text does not
            // survive the round trip.
            return VeltaLio.Serialization.Json.Deserialize<T>(System.Text.Encoding.ASCII.GetString(payload));
        }

        /// <summary>
        /// Serialize object into JSON
        /// </summary>
        /// <param name="obj">object to serialize</param>
        /// <returns>JSON payload</returns>
        public override byte[] Serialize(object obj)
        {
            return System.Text.Encoding.ASCII.GetBytes(VeltaLio.Serialization.Json.Serialize(obj));
        }
    }
}
