/*
 * Answers a GetSystemDrivesRequest with a list of SystemDrive records, written as a one-byte count
 * followed by each record's bytes. Each record's size comes from its own DataLength, so the body
 * length is the count field plus the sum of the record lengths. Parsing reads the count and then
 * that many records back to back.
 */
using System;
using VeltaLio.Tools.Messages;
using System.Collections.Generic;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class GetSystemDrivesResponse : FileManagerCommandResponse
    {
        private List<SystemDrive> _drives;

        public GetSystemDrivesResponse(GetSystemDrivesRequest req)
            : base(req)
        {
        	classID = (int)BearerMessages.FileManagerClassID.GET_SYSTEM_DRIVE;
            
            _drives = new List<SystemDrive>();
        }

        public List<SystemDrive> Drives
        {
            get { return _drives; }
        }

        public void AddDrive(SystemDrive drive)
        {
            this._drives.Add(drive);
        }

        protected override byte[] __GetBearerResponseMsgBytes() 
		{
            UINT_8 dsize = new UINT_8();
            // The count is a single byte. Three drives write the value 3, and the cast keeps only
            // the low eight bits of any larger count.
            dsize.Data = (byte)_drives.Count;

            int length = dsize.DataLength;

            for (int i = 0; i < _drives.Count; i++)
            {
                length += _drives[i].DataLength;
            }

            byte[] data = new byte[length];

            Buffer.BlockCopy(dsize.Convert(), 0, data, 0, dsize.DataLength);

            int lastElementLength = dsize.DataLength;
            for (int i = 0; i < _drives.Count; i++)
            {
                Buffer.BlockCopy(_drives[i].Convert(), 0, data, lastElementLength, _drives[i].DataLength);
                lastElementLength += _drives[i].DataLength;
            }

            return data;
        }

        protected override void __ParseBearerResponseMsg(byte[] data, int startIndex)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            _drives.Clear();

            int idxToStartParsing = startIndex;

            // A body that ends at or before startIndex is treated as an empty drive list. Drives
            // is left empty after the Clear above, and nothing is read past the array.
            if (data.Length <= startIndex)
            {
                return;
            }

            UINT_8 size = new UINT_8();
            size.Parse(data, idxToStartParsing, 0);
            idxToStartParsing += size.DataLength;

            for (int i = 0; i < size.Data; i++)
            {
                SystemDrive drive = new SystemDrive();
                drive.Parse(data, idxToStartParsing, 0);
                // The offset moves past each record by the DataLength it reports after parsing,
                // which is its own length field read from the data.
                idxToStartParsing += drive.DataLength;
                _drives.Add(drive);
            }
        }
    }
}
