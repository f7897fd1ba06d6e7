/*
 * Response to GetAppListRequest holding a list of AppInfo entries. The payload is a signed 32-bit
 * count followed by each entry's serialized bytes, back to back with no separators. Callers fill
 * the list through Add before sending. Parsing clears it and rebuilds it by reading count entries,
 * each starting where the previous one ended. AppInfo is three consecutive Unicode strings: name,
 * package and info. The fields themselves determine their lengths, and DataLength always sums the
 * three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class GetAppListResponse : Messages.BearerResponseMessage
    {
        public GetAppListResponse(GetAppListRequest req) : base(req)
        {
			appInfos = new List<AppInfo>();
        }

        public void Add(AppInfo appInfo)
        {
            appInfos.Add(appInfo);
        }

        /// <summary>
        /// This exposes the live backing list, so a later parse changes what an earlier enumeration
        /// would see.
        /// </summary>
        public IEnumerable<AppInfo> Apps { get { return appInfos; } }

        #region implementation

        protected override byte[] GetBearerResponseMsgBytes()
        {
            // The count is taken from the list at send time. For example, two apps of 20 and 30
            // bytes give a buffer of count.DataLength + 50 bytes. The first app starts at offset
            // count.DataLength and the second at count.DataLength + 20.
            var count = new INT_32() { Data = appInfos.Count };
            var ret = new byte[count.DataLength +
                              appInfos.Sum(a => a.DataLength)];
            var index = 0;
            Buffer.BlockCopy(count.Convert(), 0, ret, index, count.DataLength);
            index += count.DataLength;
            foreach (var a in appInfos)
            {
                Buffer.BlockCopy(a.Convert(), 0, ret, index, a.DataLength);
                index += a.DataLength;
            }

            return ret;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // Clearing first means parsing twice on the same instance replaces entries instead of
            // appending to them.
            appInfos.Clear();
            var startIndex = 0;

            var count = new INT_32();
            count.Parse(data, 0);
            startIndex += count.DataLength;
            // A zero or negative count yields an empty list, because the loop body never runs.
            for (var i = 0; i < count.Data; i++)
            {
                var appInfo = new AppInfo();
                // Each entry is parsed at the running offset, and its own DataLength then advances
                // the offset to the next entry.
                appInfo.Parse(data, startIndex);
                startIndex += appInfo.DataLength;
                appInfos.Add(appInfo);
            }
        }

        readonly List<AppInfo> appInfos;

        #endregion
    }

    /// <summary>
    /// Serializable application descriptor made of three Unicode strings, always written and read
    /// in the order name, package, info.
    /// </summary>
    public class AppInfo : ApData
    {
        public AppInfo()
        {
            appName = new STRING_UNICODE();
            pkgName = new STRING_UNICODE();
            info = new STRING_UNICODE();
        }

        public string ApplicationName
        {
            get { return appName.Data; }
            set { appName.Data = value; }
        }

        public string PackageName
        {
            get { return pkgName.Data; }
            set { pkgName.Data = value; }
        }

        public string Info
        {
            get { return info.Data; }
            set { info.Data = value; }
        }

        /// <summary>
        /// The strings are copied into one buffer at cumulative offsets, so the package starts at
        /// appName.DataLength and info starts after both.
        /// </summary>
        public override byte[] Convert()
        {
            var ret = new byte[appName.DataLength + pkgName.DataLength +
                               info.DataLength];
            var startIndex = 0;

            Buffer.BlockCopy(appName.Convert(), 0, ret, startIndex, appName.DataLength);
            startIndex += appName.DataLength;

            Buffer.BlockCopy(pkgName.Convert(), 0, ret, startIndex, pkgName.DataLength);
            startIndex += pkgName.DataLength;

            Buffer.BlockCopy(info.Convert(), 0, ret, startIndex, info.DataLength);

            return ret;
        }

        public override int DataLength
        {
            get { return appName.DataLength + pkgName.DataLength + info.DataLength; }
        }

        public override ApDataType Type
        {
            get { return ApDataType.DISPLAYDEVICE; }
        }

        /// <summary>
        /// The length argument is not used. Each string finds its own end, and the next one starts
        /// at the running index.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            var index = startIndex;
            appName.Parse (data, index);
            index += appName.DataLength;
            pkgName.Parse (data, index);
            index += pkgName.DataLength;
            info.Parse (data, index);
        }

        public override string ToString()
        {
            return $"Name: {ApplicationName}, Package: {PackageName}, Info: {Info}"; 
        }

        readonly STRING_UNICODE appName;
        readonly STRING_UNICODE pkgName;
        readonly STRING_UNICODE info;

    }
}
