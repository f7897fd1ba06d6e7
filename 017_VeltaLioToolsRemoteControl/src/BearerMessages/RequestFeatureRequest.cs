using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the RequestFeature message, which is send from helper
	/// to the device. 
	/// </summary>
	/// <see cref="INT_64"/>
	public class RequestFeatureRequest : BearerRequestMessage
	{
		readonly INT_64 featureId;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RequestFeatureRequest()
		{
			classID = (byte)(BearerClasses.RequestFeature);
			featureId = new INT_64();
		}

		/// <summary>
		/// The unique feature id.
		/// </summary>
		public Int64 FeatureId
		{
			get { return featureId.Data; }
			set { featureId.Data = value; }
		}

		// <see cref="BearerRequestMessage.__GetBytes()"/>
		protected override byte[] __GetBytes()
		{
			// The payload is exactly the encoded feature id, with no other fields.
			return ((ApData)featureId).Convert();
		}

		// <see cref="BearerRequestMessage.__Parse"/>
		protected override void __Parse(byte[] data)
		{
			// A null or too-short payload is ignored, leaving FeatureId at its previous value
			// instead of throwing.
			if (data?.Length >= featureId.DataLength)
			{
				featureId.Parse(data, 0);
			}
		}
	}
}
