using System;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Posts the list of feature capabilities.
    /// </summary>
    public class FeatureCapabilityPost : BearerPostMessage
    {
        /// <summary>
        /// The constructor replaces this initializer, so the value ends up as a new, empty
        /// STRING_ASCII either way.
        /// </summary>
        public STRING_ASCII capabilityList = new STRING_ASCII
            ();

        /// <summary>
        /// Constructor
        /// </summary>
        public FeatureCapabilityPost()
        {
            classID = 17;
            capabilityList = new STRING_ASCII();
        }

        #region implementation
        /// <summary>
        /// The payload is exactly the capability list string.
        /// </summary>
        protected override byte[] __GetBytes()
        {
            int startIndex = 0;
            byte[] retValue = new byte[capabilityList.DataLength];
            Buffer.BlockCopy(capabilityList.Convert(), 0, retValue, startIndex, 
                capabilityList.DataLength);
            return retValue;
        }       

        /// <summary>
        /// Null is rejected explicitly; otherwise the whole payload is the list.
        /// </summary>
        protected override void __Parse(byte[] data)
        {
            int startIndex = 0;

            if (data == null)
                throw new ArgumentNullException("data");

            capabilityList.Parse(data, startIndex, data.Length);
        }
        #endregion
    }
}
