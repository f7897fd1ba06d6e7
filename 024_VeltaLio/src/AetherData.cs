/*
 * Defines the common base for protocol values: each one reports a type code and a serialized
 * length, writes itself as bytes and reads itself back. Callers go through Parse, which checks its
 * arguments before handing off to the subclass's __Parse, and ApData<T> adds the typed Data value.
 */
using System;

namespace VeltaLio
{
    public abstract class ApData
    {
        public abstract ApDataType Type { get; }
        public abstract byte[] Convert();
        public abstract int DataLength { get; }
        public virtual object GetData() { return this; }
        protected abstract void __Parse(byte[] data, int startIndex, int length);
        /// <summary>
        /// The shorter overloads pass length 0; fixed-size and length-prefixed types ignore it, but
        /// types that rely on a caller-given length then read nothing.
        /// </summary>
        public void Parse(byte[] data) { Parse(data, 0, 0); }
        public void Parse(byte[] data, int startIndex) { Parse(data, startIndex, 0); }
        public void Parse(byte[] data, int startIndex, int length)
        {
            if (data == null)
                throw new Exception("Data cannot be Null");
            if (startIndex > data.Length)
                throw new Exception("Invalid Start Length Parameter");
            this.__Parse(data, startIndex, length);
        }
    }

	public abstract class ApData<T> : ApData
    {
        public abstract T Data { get; set; }
        /// <summary>
        /// Sealed so that every typed value reports its boxed Data rather than the wrapper itself.
        /// </summary>
        public sealed override object GetData() { return this.Data; }

    }

    /// <summary>
    /// UINT_8 to DATETIME run from 1 to 14, so AP_STRING_UTF8 is 15 and the codes after it follow
    /// up to 21, all fitting the byte base type.
    /// </summary>
    public enum ApDataType : byte
    {
        NONE = 0,
        UINT_8 = 1,
        INT_16,
        UINT_16,
        INT_32,
        UINT_32,
        INT_64,
        DOUBLE,
        STRING_ASCII,
        STRING_BASE64,
        ARRAY_BYTE,
        STRING_UNICODE,
        STRUCT,
        ARRAY_RAWBYTE,
        DATETIME,
        // Names the message classes use: aliases of the codes above, and codes of their own structures.
        Struct = STRUCT,
        Bytes = ARRAY_BYTE,
        AP_STRING_UTF8 = DATETIME + 1,
        AP_DATA_GENERIC,
        DISPLAYDEVICE,
        DisplayDeviceEx,
        SCREEN_RESOLUTION,
        REMOTEACCESSCONTROL,
        Relative
    }
}
