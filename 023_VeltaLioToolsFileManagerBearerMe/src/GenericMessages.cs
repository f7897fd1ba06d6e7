/*
 * Holds the capability exchange: a request with no body, a response whose entire body is one ASCII
 * string, and FeatureCapability, an XML-serializable class for authentication and compression
 * settings. The response does not use the status-and-message prefix of FileManagerCommandResponse.
 * Its bytes are only the capability string.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FeatureCapabilityRequest : BearerRequestMessage
    {
        public FeatureCapabilityRequest()
        {
            this.classID = (byte)FileManagerClassID.FEATURE_CAPABILITY;
        }

        protected override byte[] __GetBytes()
        {
            return null;
        }

        protected override void __Parse(byte[] data)
        {

        }
    }

    /// <summary>
    /// This is sent as a response to the FeatureCapabilityRequest
    /// </summary>
    public class FeatureCapabilityResponse : BearerResponseMessage
    {
        public STRING_ASCII capabilityList = new STRING_ASCII();

        public FeatureCapabilityResponse(FeatureCapabilityRequest request)
            :base(request)
        {
        }

        #region Request/Response Related
        protected override byte[] GetBearerResponseMsgBytes()
        {
            byte[] data = new byte[this.capabilityList.DataLength];
            this.capabilityList.Convert().CopyTo(data, 0);
            return data;
        }

        protected override void ParseBearerResponseMsg(byte[] data)
        {
            // The whole body is the string, so it is parsed from offset 0 across the full buffer
            // length.
            this.capabilityList.Parse(data, 0, data.Length);
        }
        #endregion
    }

    /// <summary>
    /// XmlSerializer writes this as a feature-capability root element. The root has version,
    /// protocol-version, auth-mode and auth-required attributes and a nested compression element.
    /// </summary>
    [Serializable, System.Xml.Serialization.XmlRootAttribute("feature-capability", IsNullable = true)]
    public class FeatureCapability
    {
        [Serializable()]
        public class Compression
        {
            [System.Xml.Serialization.XmlAttribute("supported")]
            public bool supported = true;

            [Serializable()]
            public enum CompressionEnum { ZIP, GZIP }

            /// <summary>
            /// Each list entry becomes its own item element, which XmlSerializer writes as the enum
            /// member name, for example ZIP.
            /// </summary>
            [System.Xml.Serialization.XmlElement("item")]
            public List<CompressionEnum> items = new List<CompressionEnum>();
        }

        [System.Xml.Serialization.XmlAttribute("auth-mode")]
        public int AuthMode;

        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version = "1.1";

        [System.Xml.Serialization.XmlAttribute("protocol-version")]
        public string ProtocolVersion = "1.0";

        [System.Xml.Serialization.XmlElement("compression")]
        public Compression compression = new Compression();

        [System.Xml.Serialization.XmlAttribute("auth-required")]
        public bool isAuthRequired = true;
    }
}
