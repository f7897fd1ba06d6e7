namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Represents what kind of data to be expected when we send over audit-content message
    /// when exception needed to be playback while Auditing (if any exception with Agent, We should send over After hand event info)
    /// </summary>
    public enum MetaData : byte
    {
        /// <summary>
        /// If pure Audit there need to be not any MetaData
        /// </summary>
        None = 0,

        /// <summary>
        /// Used .NET JSON Serializer to serailize so that we can deserailize effectively at Agent side. If have to send exception to Agent, we have to send complete metadata string and using concate exception to GetBytes from AclMessage class.
        /// </summary>
        NameValuePair = 1,

        /// <summary>
        /// To support backward compatibility clients will send data in json format.
        /// </summary>
        JsonData = 2,

        // Name the remote control tool uses.
        Json = JsonData
    }
}
