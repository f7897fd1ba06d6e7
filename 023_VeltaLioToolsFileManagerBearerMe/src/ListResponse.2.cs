/*
 * Answers a ListRequest with a directory listing of _File entries, written as a one-byte count
 * followed by each entry's own bytes. The parse mirrors this by reading the count and then that
 * many entries back to back.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Collections.Generic;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class ListResponse : FileManagerCommandResponse
    {
        private List<_File> fileList = new List<_File>();

        public ListResponse(ListRequest req)
            : base(req)
        {
            classID = (int)BearerMessages.FileManagerClassID.LIST;
        }

        public List<_File> Files
        {
            get { return fileList; }
        }

        public void AddFile(_File file)
        {
            this.fileList.Add(file);
        }

        /// <summary>
        /// Returns a snapshot array that later AddFile calls do not affect, unlike the list
        /// returned by Files.
        /// </summary>
        public _File[] GetFiles()
        {
            return fileList.ToArray();
        }

        protected override byte[] __GetBearerResponseMsgBytes() 
		{
			UINT_8 dsize = new UINT_8();
            // The count is one byte, so the cast keeps only the low eight bits of the entry count.
            // ListExResponse uses a four-byte count instead.
            dsize.Data = (byte)fileList.Count;

            int length = dsize.DataLength;

            for (int i = 0; i < fileList.Count; i++)
            {
                length += fileList[i].DataLength;
            }

            byte[] data = new byte[length];

            Buffer.BlockCopy(dsize.Convert(), 0, data, 0, dsize.DataLength);

            int lastElementLength = dsize.DataLength;
            for (int i = 0; i < fileList.Count; i++)
            {
                Buffer.BlockCopy(fileList[i].Convert(), 0, data, lastElementLength, fileList[i].DataLength);
                lastElementLength += fileList[i].DataLength;
            }

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The list is cleared first, so parsing replaces any entries already in it.
            fileList.Clear();

            int idxToStartParsing = startIndex;

            UINT_8 size = new UINT_8();
            size.Parse(data, idxToStartParsing, data.Length);
            idxToStartParsing += size.DataLength;

            for (int i = 0; i < size.Data; i++)
            {
                _File f = new _File();
                f.Parse(data, idxToStartParsing, data.Length);
                // After parsing, each _File's DataLength is its record length from the data, so
                // the next entry starts right after it.
                idxToStartParsing += f.DataLength;

                fileList.Add(f);
            }
        }
    }
}
