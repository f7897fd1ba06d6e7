/*
 * Result object pairing a session handle string with its security descriptor, both marked as
 * DataMember.
 */
using VeltaLio.Auth.SecurityDescriptor;
using System.Runtime.Serialization;

namespace VeltaLio.Channels.AnchorChannel
{
    public class SessionHandleResponse
    {
        [DataMember]
        public string Handle { get; set; }

        [DataMember]
        public SecurityDescriptor SecurityDescriptorInfo { get; set; }
    }

}
