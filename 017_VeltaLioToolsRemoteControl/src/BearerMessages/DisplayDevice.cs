/*
 * Serializes a display's identity, position, size and primary flag, plus a list of string
 * name/value pairs, into one byte buffer, and reads it back. DisplayDevice writes its fields in a
 * fixed order and ends with a PROPERTY_COLLECTION. That collection writes a pair count followed by
 * each NAME_VALUE as two back-to-back Unicode strings. Each Convert sizes its buffer from
 * DataLength, and each __Parse walks the same order, so writer and reader must stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Wire layout, in order: id, name, x, y, width, height, one flag byte, then the property
    /// collection. Convert, __Parse and DataLength must all follow this same sequence.
    /// </summary>
    public class DisplayDevice : ApData
    {
        private readonly INT_32 deviceId;
        private readonly STRING_UNICODE deviceName;
        private readonly INT_32 x;
        private readonly INT_32 y;
        private readonly INT_32 width;
        private readonly INT_32 height;
        private readonly PROPERTY_COLLECTION props;
        public DisplayDevice()
        {
            deviceId = new INT_32();
            deviceName = new STRING_UNICODE();
            x = new INT_32();
            y = new INT_32();
            width = new INT_32();
            height = new INT_32();
            props = new PROPERTY_COLLECTION();
        }

        public int Id { get => deviceId.Data; set => deviceId.Data = value; }
        public string Name { get => deviceName.Data; set => deviceName.Data = value; }
        
        public int X { get => x.Data; set => x.Data = value; }
        public int Y { get => y.Data; set => y.Data = value; }
        public int Width { get => width.Data; set => width.Data = value; }
        public int Height { get => height.Data; set => height.Data = value; }
        /// <summary>
        /// This flag has no ApData field behind it. Its single byte is therefore counted by hand in
        /// DataLength and written and read directly in Convert and __Parse.
        /// </summary>
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Delegates to the collection: an existing name has its value replaced, otherwise a new
        /// pair is appended. For example, adding ("mode","A") then ("mode","B") leaves one pair
        /// holding "B".
        /// </summary>
        public void AddProperty(string name, string value)
        {
            props.AddOrUpdate(name, value);
        }

        /// <summary>
        /// Returns null when no property has that name.
        /// </summary>
        public string GetProperty(string name)
        {
            return props.GetValue(name);
        }

        /// <summary>
        /// Enumerates the live list, so adding a property while iterating makes the List enumerator
        /// throw.
        /// </summary>
        public IEnumerable<NAME_VALUE> Properties { get => props; }
        public override ApDataType Type => ApDataType.AP_DATA_GENERIC;

        /// <summary>
        /// The literal 1 is the IsPrimary byte. The total must equal the bytes Convert writes,
        /// because Convert allocates its buffer from this value.
        /// </summary>
        public override int DataLength => (deviceId.DataLength + deviceName.DataLength +
            x.DataLength + y.DataLength + width.DataLength + height.DataLength + 1 +
            props.DataLength);

        public override byte[] Convert()
        {
            byte[] buf = new byte[DataLength];
            int offset = 0;

            // Each offset advance uses the field's DataLength, so every segment lands directly
            // after the previous one.
            Buffer.BlockCopy(deviceId.Convert(), 0, buf, offset, deviceId.DataLength); offset += deviceId.DataLength;
            Buffer.BlockCopy(deviceName.Convert(), 0, buf, offset, deviceName.DataLength); offset += deviceName.DataLength;
            Buffer.BlockCopy(x.Convert(), 0, buf, offset, x.DataLength); offset += x.DataLength;
            Buffer.BlockCopy(y.Convert(), 0, buf, offset, y.DataLength); offset += y.DataLength;
            Buffer.BlockCopy(width.Convert(), 0, buf, offset, width.DataLength); offset += width.DataLength;
            Buffer.BlockCopy(height.Convert(), 0, buf, offset, height.DataLength); offset += height.DataLength;
            // The flag is stored as 1 for primary and 0 otherwise.
            buf[offset] = (byte)(this.IsPrimary ? 1 : 0); offset++;
            Buffer.BlockCopy(props.Convert(), 0, buf, offset, props.DataLength);

            return buf;
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            int offset = startIndex;
            // The offset advances by each field's DataLength read after that field is parsed, so
            // the name's length comes from the data just parsed.
            deviceId.Parse(data, offset); offset += deviceId.DataLength;
            deviceName.Parse(data, offset); offset += deviceName.DataLength;
            x.Parse(data, offset); offset += x.DataLength;
            y.Parse(data, offset); offset += y.DataLength;
            width.Parse(data, offset); offset += width.DataLength;
            height.Parse(data, offset); offset += height.DataLength;
            // Only a byte of exactly 1 reads as primary; any other value, such as 2, reads as
            // false.
            this.IsPrimary = data[offset] == 1; offset++;
            props.Parse(data, offset);
        }
        public override string ToString()
        {
            return $"Display Adapter(Id: {this.Id}, Name: {this.Name}, Location: ({this.X},{this.Y}), Resolution: {this.Width}x{this.Height}, Properties: {props})";
        }
    }

    /// <summary>
    /// Count-prefixed list of name/value pairs. The count is refreshed from the list on every
    /// Convert, so callers never maintain it.
    /// </summary>
    public class PROPERTY_COLLECTION : ApData, IEnumerable<NAME_VALUE>
    {
        INT_32 count;
        List<NAME_VALUE> nvPairs;
        public PROPERTY_COLLECTION()
        {
            count = new INT_32();
            nvPairs = new List<NAME_VALUE>();
        }

        /// <summary>
        /// Reports the list size, not the stored count field, which changes only in Convert or
        /// __Parse.
        /// </summary>
        public int Count { get => nvPairs.Count; }

        /// <summary>
        /// Linear scan using case-sensitive string equality that returns the first match, or null
        /// if none. Parsed data can contain duplicate names, and then later duplicates stay hidden
        /// here.
        /// </summary>
        public string GetValue(string name)
        {
            foreach (NAME_VALUE nv in nvPairs)
            {
                if (nv.Name == name)
                {
                    return nv.Value;
                }
            }
            return null;
        }

        public void AddOrUpdate(string name, string value)
        {
            foreach (NAME_VALUE nv in nvPairs)
            {
                if (nv.Name == name)
                {
                    nv.Value = value;
                    return;
                }
            }
            nvPairs.Add(new NAME_VALUE() { Name = name, Value = value });
        }

        public override ApDataType Type => ApDataType.AP_DATA_GENERIC;

        public override int DataLength => count.DataLength +
            nvPairs.Sum(a => a.DataLength);


        public override byte[] Convert()
        {
            // Set before serializing so the prefix matches the pairs written. For example, three
            // pairs produce a count of 3 followed by three NAME_VALUE blocks.
            count.Data = nvPairs.Count;
            byte[] buf = new byte[DataLength];
            int offset = 0;

            Buffer.BlockCopy(count.Convert(), 0, buf, offset, count.DataLength); offset += count.DataLength;
            foreach (NAME_VALUE nvp in nvPairs)
            {
                Buffer.BlockCopy(nvp.Convert(), 0, buf, offset, nvp.DataLength); offset += nvp.DataLength;
            }
            return buf;
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            // Cleared first, so parsing into a reused instance replaces earlier pairs rather than
            // appending to them.
            nvPairs.Clear();
            int offset = startIndex;
            count.Parse(data, offset); offset += count.DataLength;
            // Loops on the parsed count: a count of 0 yields an empty list, and a negative count
            // also adds nothing.
            for (int i = 0; i < count.Data; i++)
            {
                NAME_VALUE nvp = new NAME_VALUE();
                nvp.Parse(data, offset); offset += nvp.DataLength;
                nvPairs.Add(nvp);
            }
        }

        public override string ToString()
        {
            return $"Count: {Count} [ {string.Join(",", nvPairs)} ]";
        }

        public IEnumerator<NAME_VALUE> GetEnumerator()
        {
            return nvPairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A single pair, serialized as the name string immediately followed by the value string, with
    /// nothing written between them.
    /// </summary>
    public class NAME_VALUE : ApData
    {
        private readonly STRING_UNICODE name;
        private readonly STRING_UNICODE value;

        public NAME_VALUE()
        {
            name = new STRING_UNICODE();
            value = new STRING_UNICODE();
        }

        public string Name { get => name.Data; set => name.Data = value; }
        public string Value { get => this.value.Data; set => this.value.Data = value; }

        public override ApDataType Type => ApDataType.AP_DATA_GENERIC;

        public override int DataLength => (name.DataLength + value.DataLength);

        public override byte[] Convert()
        {
            byte[] buf = new byte[DataLength];

            Buffer.BlockCopy(name.Convert(), 0, buf, 0, name.DataLength);
            Buffer.BlockCopy(value.Convert(), 0, buf, name.DataLength, value.DataLength);

            return buf;
        }

        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            name.Parse(data, startIndex);
            // The value starts where the name ends, so the name must be parsed first for its
            // DataLength to be known.
            value.Parse(data, startIndex + name.DataLength);
        }

        public override string ToString()
        {
            return $"({Name} : {Value})";
        }
    }
}
