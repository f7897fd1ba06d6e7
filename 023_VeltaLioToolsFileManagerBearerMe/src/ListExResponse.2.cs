/*
 * Answers a ListExRequest with _File entries, written as a four-byte UINT_32 count followed by
 * each entry's bytes. It matches ListResponse except that the count is 32 bits wide rather than 8.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Collections.Generic;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class ListExResponse : FileManagerCommandResponse
    {
        private List<_File> fileList = new List<_File>();

        public ListExResponse(ListExRequest req)
            : base(req)
        {
            classID = (int)FileManagerClassID.LIST_EX;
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
        /// Returns a copy as an array. Files, by contrast, exposes the live list that AddFile and
        /// parsing change.
        /// </summary>
        public _File[] GetFiles()
        {
            return fileList.ToArray();
        }

        protected override byte[] __GetBearerResponseMsgBytes()
        {
			UINT_32 dsize = new UINT_32 ();
			dsize.Data = (uint)fileList.Count;

			int length = dsize.DataLength;

			for (int i = 0; i < fileList.Count; i++)
			{
				length += fileList [i].DataLength;
			}

			byte[] data = new byte[length];

			Buffer.BlockCopy (dsize.Convert (), 0, data, 0, dsize.DataLength);

			int lastElementLength = dsize.DataLength;
			for (int i = 0; i < fileList.Count; i++)
			{
				Buffer.BlockCopy (fileList [i].Convert (), 0, data, lastElementLength, fileList [i].DataLength);
				lastElementLength += fileList [i].DataLength;
			}

			return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

			// The list is cleared first, so parsing into a reused response replaces the earlier
			// entries rather than adding to them.
			fileList.Clear ();

			int idxToStartParsing = startIndex;

			UINT_32 size = new UINT_32 ();
			size.Parse (data, idxToStartParsing, data.Length);
			idxToStartParsing += size.DataLength;

			// The loop runs for the count read from the data. Each entry moves the offset on by
			// its parsed DataLength, which is its own record length.
			for (int i = 0; i < size.Data; i++)
			{
				_File f = new _File ();
				f.Parse (data, idxToStartParsing, data.Length);
				idxToStartParsing += f.DataLength;

				fileList.Add (f);
			}
        }
    }
}
