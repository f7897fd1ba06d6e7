/*
 * Reports changed codec parameters as a count followed by that many change records, each holding a
 * parameter name, new value and old value as Unicode strings. Records are collected with Add and
 * exposed through Changes. They are serialized by concatenating each record's own conversion after
 * the count, and rebuilt by parsing the count and then each record in turn at a running offset.
 */
using System.Collections.Generic;
using System.Linq;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class CodecParametersChangedPost : BearerPostMessage
    {
        private readonly List<ChangeData> changes;

        /// <summary>
        /// ChangeData is a struct-typed data item whose size is the sum of its three strings, which
        /// are written and read in name, new value, old value order.
        /// </summary>
        public class ChangeData : ApData
        {
            private readonly STRING_UNICODE parameterName;
            private readonly STRING_UNICODE newParameterValue;
            private readonly STRING_UNICODE oldParameterValue;

            public ChangeData()
            {
                parameterName = new STRING_UNICODE();
                newParameterValue = new STRING_UNICODE();
                oldParameterValue = new STRING_UNICODE();
            }

            public string ParameterName
            {
                get { return parameterName.Data; }
                set { parameterName.Data = value; }
            }

            public string NewParameterValue
            {
                get { return newParameterValue.Data; }
                set { newParameterValue.Data = value; }
            }

            public string OldParameterValue
            {
                get { return oldParameterValue.Data; }
                set { oldParameterValue.Data = value; }
            }

            public override byte[] Convert()
            {
                var result = new byte[parameterName.DataLength + newParameterValue.DataLength + oldParameterValue.DataLength];

                var position = 0;
                System.Buffer.BlockCopy(parameterName.Convert(), 0, result, position, parameterName.DataLength);
                position += parameterName.DataLength;
                System.Buffer.BlockCopy(newParameterValue.Convert(), 0, result, position, newParameterValue.DataLength);
                position += newParameterValue.DataLength;
                System.Buffer.BlockCopy(oldParameterValue.Convert(), 0, result, position, oldParameterValue.DataLength);
                return result;
            }

            public override int DataLength => parameterName.DataLength + newParameterValue.DataLength + oldParameterValue.DataLength;

            public override ApDataType Type => ApDataType.Struct;

            /// <summary>
            /// The length argument is not used; each string starts where the previous one ended,
            /// measured by the DataLength it reports after parsing.
            /// </summary>
            protected override void __Parse(byte[] data, int startIndex, int length)
            {
                var startOffset = startIndex;
                parameterName.Parse(data, startOffset);
                startOffset += parameterName.DataLength;
                newParameterValue.Parse(data, startOffset);
                startOffset += newParameterValue.DataLength;
                oldParameterValue.Parse(data, startOffset);
            }

            public override string ToString()
            {
               return $"ParameterName: {ParameterName}, NewParameterValue: {NewParameterValue}, OldParameterValue: {OldParameterValue}";
            }
        }

        public CodecParametersChangedPost()
        {
            classID = (uint)MessageClassIDs.CodecParametersChangedPost;
            changes = new List<ChangeData>();
        }

        public void Add(ChangeData codecParameterInfo)
        {
            changes.Add(codecParameterInfo);
        }

        /// <summary>
        /// Changes hands out the internal list typed as an enumerable, so it reflects later Add or
        /// parse calls.
        /// </summary>
        public IEnumerable<ChangeData> Changes => changes;

        protected override byte[] __GetBytes()
        {
            INT_32 count = new INT_32 { Data = changes.Count };
            // For example, two records of 20 and 30 bytes give a buffer of the count length plus
            // 50, with the first record starting right after the count.
            var result = new byte[count.DataLength + changes.Sum(a => a.DataLength)];
            var position = 0;
            System.Buffer.BlockCopy(count.Convert(), 0, result, position, count.DataLength);
            position += count.DataLength;
            foreach (var change in changes)
            {
                System.Buffer.BlockCopy(change.Convert(), 0, result, position, change.DataLength);
                position += change.DataLength;
            }
            return result;
        }

        protected override void __Parse(byte[] data)
        {
            // Clearing first makes parsing replace any records already held instead of appending
            // to them.
            changes.Clear();
            int position = 0;
            INT_32 count = new INT_32();
            count.Parse(data, 0);
            position += count.DataLength;
            // A negative count, or one larger than the number of bytes left after the count, is
            // rejected before the loop. For example, if the count takes 4 of 10 bytes, any count
            // above 6 is rejected.
            if (count.Data < 0 || count.Data > data.Length - position)
            {
                throw new System.ArgumentOutOfRangeException("data");
            }
            for (int i = 0; i < count.Data; i++)
            {
                var change = new ChangeData();
                change.Parse(data, position);
                position += change.DataLength;
                changes.Add(change);
            }
        }
    }
}
