/*
 * Holds the ACL returned for an AclRequest and maps it to and from bytes. The body is a flat
 * sequence of three parts registered in the base's simpleParameters list: a network-controlled
 * flag, a RemoteControlAclElement with four permission bytes, and an ApplicationControlAclElement
 * with a restriction flag, a count byte and that many Unicode application names. Serializing and
 * parsing both walk these lists in registration order, so the order of the Add calls is the wire
 * layout.
 */
using System.Collections.Generic;
using VeltaLio.Tools.RemoteControl.Common;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class AclResponse : BearerResponseMessage
    {
        public UINT_8 isAclNetworkControlled = new UINT_8();
        public RemoteControlAclElement RemoteControlElement = new RemoteControlAclElement();
        public ApplicationControlAclElement ApplicationControlElement = new ApplicationControlAclElement();

        public AclResponse(AclRequest req)
            : base(req)
        {
            // Adding, removing or reordering these entries changes the byte layout for both
            // GetBearerResponseMsgBytes and ParseBearerResponseMsg.
            this.simpleParameters.Add(isAclNetworkControlled);
            this.simpleParameters.Add(RemoteControlElement);
            this.simpleParameters.Add(ApplicationControlElement);
        }

        /// <summary>
        /// Reads true only when the stored byte is exactly 1, as do the flags below; any other
        /// value, such as 2, reads false.
        /// </summary>
        public bool IsAclNetworkControlled
        {
            get { return isAclNetworkControlled.Data == 1; }
            set { isAclNetworkControlled.Data = (byte)(value == true ? 1 : 0); }
        }

        protected override byte[] GetBearerResponseMsgBytes()
        {
            return this.__SerializeSimpleParameterList();
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            this.__ParseIntoSimpleParameterList(data, 0);
        }
    }

    public class RemoteControlAclElement : ApData
    {
        private readonly UINT_8 allowDisplayCapture = new UINT_8();
        private readonly UINT_8 allowScreenTap = new UINT_8();
        private readonly UINT_8 allowKeyPress = new UINT_8();
        private readonly UINT_8 enableUserKeyPressRecording = new UINT_8();
        /// <summary>
        /// A list of its own, separate from the response's, holding the four flags in wire order
        /// for Convert, DataLength and __Parse.
        /// </summary>
        private readonly List<ApData> simpleParameters = new List<ApData>();

        public RemoteControlAclElement()
        {
            this.simpleParameters.Add(allowDisplayCapture);
            this.simpleParameters.Add(allowScreenTap);
            this.simpleParameters.Add(allowKeyPress);
            this.simpleParameters.Add(enableUserKeyPressRecording);
        }

        public override ApDataType Type
        {
            get { return ApDataType.REMOTEACCESSCONTROL; }
        }

        public override byte[] Convert()
        {
            return Messages.MessageUtil.Serialize(simpleParameters);
        }

        public override int DataLength
        {
            get { return Messages.MessageUtil.GetSize(simpleParameters); }
        }

        /// <summary>
        /// Fills the four flags in list order from startIndex; the length argument is not passed
        /// on.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            Messages.MessageUtil.ParseIntoParametersList(simpleParameters, data, startIndex);
        }

        public bool AllowDisplayCapture
        {
            get { return allowDisplayCapture.Data == 1; }
            set { allowDisplayCapture.Data = (byte)(value == true ? 1 : 0); }
        }

        public bool AllowScreenTap
        {
            get { return allowScreenTap.Data == 1; }
            set { allowScreenTap.Data = (byte)(value == true ? 1 : 0); }
        }

        public bool AllowKeyPress
        {
            get { return allowKeyPress.Data == 1; }
            set { allowKeyPress.Data = (byte)(value == true ? 1 : 0); }
        }

        public bool EnableUserKeyPressRecording
        {
            get { return enableUserKeyPressRecording.Data == 1; }
            set { enableUserKeyPressRecording.Data = (byte)(value == true ? 1 : 0); }
        }
    }

    public class ApplicationControlAclElement : ApData
    {
        private readonly UINT_8 enableApplicationRestriction = new UINT_8();
        private readonly UINT_8 recordCount = new UINT_8();
        /// <summary>
        /// Names sit outside simpleParameters because their number varies; recordCount is the byte
        /// written before them that says how many follow.
        /// </summary>
        private readonly List<STRING_UNICODE> appList = new List<STRING_UNICODE>();
        private readonly List<ApData> simpleParameters = new List<ApData>();

        public ApplicationControlAclElement()
        {
            this.simpleParameters.Add(enableApplicationRestriction);
            this.simpleParameters.Add(recordCount);
        }

        /// <summary>
        /// Bumps the count byte along with the list, so Convert writes a count that matches the
        /// names that follow it.
        /// </summary>
        public void AddApplication(string appName)
        {
            STRING_UNICODE appNameData = new STRING_UNICODE();
            appNameData.Data = appName;
            appList.Add(appNameData);

            recordCount.Data++;
        }

        /// <summary>
        /// Returns a fresh list of the strings, so adding to it leaves the element unchanged; use
        /// AddApplication to add a name.
        /// </summary>
        public List<string> ApplicationList
        {
            get
            {
                List<string> appNames = new List<string>();
                for (int i = 0; i < appList.Count; i++)
                {
                    appNames.Add(appList[i].Data);
                }

                return appNames;
            }
        }

        public bool EnableApplicationRestriction
        {
            get { return enableApplicationRestriction.Data == 1; }
            set { enableApplicationRestriction.Data = (byte)(value == true ? 1 : 0); }
        }

        public override ApDataType Type
        {
            get { return ApDataType.REMOTEACCESSCONTROL; }
        }

        /// <summary>
        /// Writes the restriction flag and count first, then each name's bytes back to back; the
        /// result is as long as DataLength, so a fixed part of n bytes plus names of 10 and 14
        /// bytes gives n + 24.
        /// </summary>
        public override byte[] Convert()
        {
            byte[] data = Messages.MessageUtil.Serialize(simpleParameters);
            int appDataLength = 0;

            for (int i = 0; i < appList.Count; i++)
            {
                appDataLength += ((ApData)appList[i]).DataLength;
            }

            byte[] serializedData = new byte[data.Length + appDataLength];
            data.CopyTo(serializedData, 0);
            int index = data.Length;


            for (int i = 0; i < appList.Count; i++)
            {
                ((ApData)appList[i]).Convert().CopyTo(serializedData, index);
                index += ((ApData)appList[i]).DataLength;
            }

            return serializedData;
        }

        public override int DataLength
        {
            get
            {
                int appDataLength = Messages.MessageUtil.GetSize(simpleParameters);
                for (int i = 0; i < appList.Count; i++)
                {
                    appDataLength += ((ApData)appList[i]).DataLength;
                }

                return appDataLength;
            }
        }

        /// <summary>
        /// Reads the flag and count, then up to recordCount names from just past them, stopping
        /// early if the data runs out. Names are appended to any already held, and recordCount is
        /// rewritten to the number actually read: a count of 3 with only two names before the end
        /// of data leaves 2.
        /// </summary>
        protected override void __Parse(byte[] data, int startIndex, int length)
        {
            Messages.MessageUtil.ParseIntoParametersList(simpleParameters, data, startIndex);
            
            int index = Messages.MessageUtil.GetSize(simpleParameters) + startIndex;

            for (int i = 0; i < recordCount.Data && index < data.Length; i++)
            {
                STRING_UNICODE appData = new STRING_UNICODE();
                // Passes 0 as length; the position then advances by the DataLength the string
                // reports after parsing.
                appData.Parse(data, index, 0);
                index += appData.DataLength;

                appList.Add(appData);
            }

            recordCount.Data = (byte)appList.Count;
        }
    }
}
