using System;
using VeltaLio.Tools.Messages;


namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
	/// <summary>
	/// Represents the RevokeFeature message, which is send from device to
	/// the hepler. 
	/// </summary>
	/// <see cref="INT_64"/>
	public class RevokeFeaturePost : BearerPostMessage
	{
		readonly INT_64 featureId;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RevokeFeaturePost()
		{
			classID = (byte)(BearerClasses.RevokeFeature);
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

		// <see cref="BearerPostMessage.__GetBytes()"/>
		protected override byte[] __GetBytes()
		{
			// The payload is only the encoded feature id.
			return ((ApData)featureId).Convert();
		}

		// <see cref="BearerPostMessage.__Parse"/>
		protected override void __Parse(byte[] data)
		{
			// A null or too-short payload is ignored, leaving FeatureId unchanged.
			if (data?.Length >= featureId.DataLength)
			{
				featureId.Parse(data, 0);
			}
		}
	}
}
