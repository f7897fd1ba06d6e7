/*
 * Response to FeatureCapabilityRequest whose entire payload is one ASCII capability-list string,
 * held in the public capabilityList field.
 */
using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class FeatureCapabilityResponse : Messages.BearerResponseMessage
    {
        /// <summary>
        /// Being a public field, callers set or read the string directly through its Data.
        /// </summary>
        public STRING_ASCII capabilityList = new STRING_ASCII();
        /// <summary>
        /// Constructor
        /// </summary>
        public FeatureCapabilityResponse(FeatureCapabilityRequest request) : base(request)
        {}

        #region implementation
        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] retValue = new byte[capabilityList.DataLength];
            capabilityList.Convert().CopyTo (retValue, 0);
            return retValue;
        }       

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // The whole payload length is taken as the string's length. Unlike
            // FeatureCapabilityPost, there is no null check before reading data.Length.
            capabilityList.Parse (data, 0, data.Length);            
        }
        #endregion
    }
}
