
/*
 * Request class 17 with no payload. __GetBytes returns null and __Parse does nothing. It shares
 * class ID 17 with FeatureCapabilityPost.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    public class FeatureCapabilityRequest : Messages.BearerRequestMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FeatureCapabilityRequest()
        {
            classID = 17;
        }

        #region implementation

        protected override byte[] __GetBytes()
        {
            return null;
        }

        protected override void __Parse(byte[] data)
        {
        }
        #endregion
    }
}
