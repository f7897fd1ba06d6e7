using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace VeltaLio.Tools.Messages
{
    /// <summary>
    /// Helpers for message bodies: lists of values written one after another, and GZip.
    /// </summary>
    public static class MessageUtil
    {
        public static int GetSize(List<ApData> parameters)
        {
            int size = 0;
            foreach (var parameter in parameters)
            {
                size += parameter.DataLength;
            }
            return size;
        }

        public static byte[] Serialize(List<ApData> parameters)
        {
            var bytes = new byte[GetSize(parameters)];
            int index = 0;
            foreach (var parameter in parameters)
            {
                parameter.Convert().CopyTo(bytes, index);
                index += parameter.DataLength;
            }
            return bytes;
        }

        /// <summary>
        /// Reads the values in list order from startIndex; each one starts where the one before
        /// ended.
        /// </summary>
        public static void ParseIntoParametersList(List<ApData> parameters, byte[] data, int startIndex)
        {
            int index = startIndex;
            foreach (var parameter in parameters)
            {
                parameter.Parse(data, index, parameter.DataLength);
                index += parameter.DataLength;
            }
        }

        public static byte[] GZipCompress(byte[] data)
        {
            using (var resultStream = new MemoryStream())
            {
                using (var gzipStream = new GZipStream(resultStream, CompressionMode.Compress))
                {
                    gzipStream.Write(data, 0, data.Length);
                }
                return resultStream.ToArray();
            }
        }

        public static byte[] GZipDecompress(byte[] data)
        {
            using (var resultStream = new MemoryStream())
            {
                using (var dataStream = new MemoryStream(data))
                using (var gzipStream = new GZipStream(dataStream, CompressionMode.Decompress))
                {
                    gzipStream.CopyTo(resultStream);
                }
                return resultStream.ToArray();
            }
        }
    }
}
