using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace VeltaLio.Tools.Messages
{
    /// <summary>
    /// A control message of the session protocol: a code, sequence numbers, source and destination
    /// module ids, and a list of named, typed parameters.
    ///
    /// Wire layout (integers big-endian, written with the ApData value types):
    ///   UINT_8  SignalCode
    ///   UINT_16 SequenceNumber
    ///   UINT_16 RefSequenceNumber (the SequenceNumber answered, 0 when none)
    ///   UINT_16 Source
    ///   UINT_16 Destination
    ///   UINT_16 parameter count, then for each parameter:
    ///     UINT_8 name length, the name in ASCII,
    ///     UINT_8 ApDataType of the value,
    ///     INT_32 value length, the value as ApData.Convert writes it.
    /// The value length is needed because STRING_ASCII and ARRAY_BYTE carry no length of their own.
    /// </summary>
    public class SignalMessage
    {
        private const int HeaderLength = 11;
        private static int lastSequenceNumber;
        private readonly List<SignalParameter> parameters = new List<SignalParameter>();

        /// <summary>
        /// Each new message takes the next sequence number, so replies can be matched to it
        /// through RefSequenceNumber. Zero is skipped because it means "no reference".
        /// </summary>
        public SignalMessage()
        {
            ushort next;
            do
            {
                next = (ushort)Interlocked.Increment(ref lastSequenceNumber);
            } while (next == 0);
            SequenceNumber = next;
        }

        public SignalCode SignalCode { get; set; }

        public ushort SequenceNumber { get; private set; }

        public ushort RefSequenceNumber { get; set; }

        public ushort Source { get; set; }

        public ushort Destination { get; set; }

        /// <summary>
        /// A reply to msg: it refers to msg's sequence number, goes back to msg's source and comes
        /// from msg's destination. The caller sets the code.
        /// </summary>
        public static SignalMessage CreateResponseFrom(SignalMessage msg)
        {
            return new SignalMessage
            {
                RefSequenceNumber = msg.SequenceNumber,
                Source = msg.Destination,
                Destination = msg.Source
            };
        }

        /// <summary>
        /// A parameter with a name already present replaces the earlier one in its place.
        /// </summary>
        public void AddParameter<T>(SignalParameter<T> parameter) where T : ApData, new()
        {
            AddParameter((SignalParameter)parameter);
        }

        private void AddParameter(SignalParameter parameter)
        {
            var index = parameters.FindIndex(p => p.Name == parameter.Name);
            if (index >= 0)
                parameters[index] = parameter;
            else
                parameters.Add(parameter);
        }

        public SignalParameter GetParameter(string name)
        {
            return parameters.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Null when the parameter is missing or holds another type.
        /// </summary>
        public SignalParameter<T> GetParameter<T>(string name) where T : ApData, new()
        {
            return GetParameter(name) as SignalParameter<T>;
        }

        public bool ContainsParameter(string name)
        {
            return GetParameter(name) != null;
        }

        /// <summary>
        /// The parameter objects are shared, not copied.
        /// </summary>
        public void CopyParametersFrom(SignalMessage msg)
        {
            foreach (var parameter in msg.parameters)
                AddParameter(parameter);
        }

        public byte[] GetBytes()
        {
            var bytes = new List<byte>();
            bytes.Add((byte)SignalCode);
            bytes.AddRange(((UINT_16)SequenceNumber).Convert());
            bytes.AddRange(((UINT_16)RefSequenceNumber).Convert());
            bytes.AddRange(((UINT_16)Source).Convert());
            bytes.AddRange(((UINT_16)Destination).Convert());
            bytes.AddRange(((UINT_16)(ushort)parameters.Count).Convert());
            foreach (var parameter in parameters)
            {
                var name = Encoding.ASCII.GetBytes(parameter.Name ?? string.Empty);
                var value = parameter.Data.Convert();
                bytes.Add((byte)name.Length);
                bytes.AddRange(name);
                bytes.Add((byte)parameter.Data.Type);
                bytes.AddRange(((INT_32)value.Length).Convert());
                bytes.AddRange(value);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Reads a whole message; the sequence number becomes the one on the wire. Throws on a
        /// short buffer or an unknown value type.
        /// </summary>
        public void Parse(byte[] data)
        {
            if (data == null || data.Length < HeaderLength)
                throw new Exception("Insufficient Data Length");

            var word = new UINT_16();
            SignalCode = (SignalCode)data[0];
            word.Parse(data, 1); SequenceNumber = word.Data;
            word.Parse(data, 3); RefSequenceNumber = word.Data;
            word.Parse(data, 5); Source = word.Data;
            word.Parse(data, 7); Destination = word.Data;
            word.Parse(data, 9);
            var count = word.Data;
            var index = HeaderLength;
            parameters.Clear();
            var length = new INT_32();
            for (int i = 0; i < count; i++)
            {
                var nameLength = data[index++];
                var name = Encoding.ASCII.GetString(data, index, nameLength);
                index += nameLength;
                var parameter = SignalParameter.Create((ApDataType)data[index++]);
                parameter.Name = name;
                length.Parse(data, index);
                index += length.DataLength;
                if (length.Data < 0 || length.Data > data.Length - index)
                    throw new Exception("Insufficient Data Length");
                parameter.Data.Parse(data, index, length.Data);
                index += length.Data;
                parameters.Add(parameter);
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendFormat("{0} SRC: {1:X} DEST: {2:X} SEQ: {3} RSEQ: {4}", SignalCode, Source, Destination, SequenceNumber, RefSequenceNumber);
            foreach (var parameter in parameters)
            {
                var value = parameter.Data.GetData();
                text.AppendFormat(", {0}: {1}", parameter.Name, value is byte[] bytes ? bytes.Length + " bytes" : value);
            }
            return text.ToString();
        }

        /// <summary>
        /// A named parameter; its value type gives the type code on the wire.
        /// </summary>
        public abstract class SignalParameter
        {
            public string Name { get; set; }

            internal abstract ApData Data { get; }

            internal static SignalParameter Create(ApDataType type)
            {
                switch (type)
                {
                    case ApDataType.UINT_8: return new SignalParameter<UINT_8>();
                    case ApDataType.INT_16: return new SignalParameter<INT_16>();
                    case ApDataType.UINT_16: return new SignalParameter<UINT_16>();
                    case ApDataType.INT_32: return new SignalParameter<INT_32>();
                    case ApDataType.UINT_32: return new SignalParameter<UINT_32>();
                    case ApDataType.INT_64: return new SignalParameter<INT_64>();
                    case ApDataType.DOUBLE: return new SignalParameter<DOUBLE>();
                    case ApDataType.STRING_ASCII: return new SignalParameter<STRING_ASCII>();
                    case ApDataType.STRING_BASE64: return new SignalParameter<STRING_BASE64>();
                    case ApDataType.ARRAY_BYTE: return new SignalParameter<ARRAY_BYTE>();
                    case ApDataType.STRING_UNICODE: return new SignalParameter<STRING_UNICODE>();
                    case ApDataType.ARRAY_RAWBYTE: return new SignalParameter<ARRAY_RAWBYTE>();
                    case ApDataType.DATETIME: return new SignalParameter<DATETIME>();
                    default: throw new Exception("Unsupported Parameter Type " + type);
                }
            }
        }

        public class SignalParameter<T> : SignalParameter where T : ApData, new()
        {
            public SignalParameter()
            {
                Value = new T();
            }

            public SignalParameter(string name, T value)
            {
                Name = name;
                Value = value;
            }

            public T Value { get; set; }

            internal override ApData Data => Value;
        }
    }
}
