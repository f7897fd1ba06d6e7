/*
 * Defines the remote-shell messages carried over the bearer layer. Each message class sets its
 * class ID and converts only its own payload to and from bytes, using the base bearer classes for
 * the Parse entry points called here. RemoteShellBearerMessageProcessor reads the message type
 * from byte 2 and the class ID from byte 3 of an incoming frame. It then builds the matching
 * request, response or post object and calls its Parse. Authentication comes in two forms: an
 * empty request answered with a one-byte code, and a version 1.1 exchange with fixed 20-byte
 * identity and challenge fields.
 */
using System;
using System.Text;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Tools.RemoteShell.BearerMessages
{
	/// <summary>
	/// Class IDs are one byte on the wire, read from byte 3 in ProcessMessage. Session-control IDs
	/// sit at 0x01–0x04 and shell traffic at 0x40–0x42. NONE has no case in the processor, so it
	/// lands in the default branch.
	/// </summary>
	public enum RemoteShellClassID : byte
	{
		NONE = 0,
		AUTHENTICATION = 0x01,
		DISCONNECT_REQUEST = 0x02,
		FEATURE_CAPABILITY = 0x03,
		AUTHENTICATION1_1 = 0x04,

		SHELL_OUTPUT = 0x40,
		SHELL_INPUT = 0x41,
		SET_WIN_SIZE = 0x42,
	};

	public class AuthenticateRequest : BearerRequestMessage
	{
		public AuthenticateRequest()
		{
			this.classID = (byte)RemoteShellClassID.AUTHENTICATION;
		}

		/// <summary>
		/// The version-1.0 request has no payload, so serialization yields an empty array and
		/// parsing reads nothing.
		/// </summary>
		protected override byte[] __GetBytes()
		{
			byte[] msgBytes = new byte[0];

			return msgBytes;
		}

		protected override void __Parse(byte[] data)
		{
		}
	}

	/// <summary>
	/// Values for the one-byte ResponseCode of AuthenticateResponse.
	/// </summary>
	public static class AuthenticateResponseCode
	{
		public const byte ACCEPTED = 0x00;
		public const byte REJECTED = 0x01;
	}

	public class AuthenticateResponse : BearerResponseMessage
	{
		public UINT_8 ResponseCode = new UINT_8();

		public AuthenticateResponse(AuthenticateRequest req)
			: base(req)
		{
			this.classID = (byte)RemoteShellClassID.AUTHENTICATION;
		}

		/// <summary>
		/// The payload is exactly one byte: the response code at offset 0.
		/// </summary>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			int byteLen = 1;

			byte[] msgBytes = new byte[byteLen];

			ResponseCode.Convert().CopyTo(msgBytes, 0);

			return msgBytes;
		}

		protected override void ParseBearerResponseMsg(byte[] data)
		{
			int index = 0;

			ResponseCode.Parse(data, index, 1);
		}
	}
	/// <summary>
	/// The same codes as AuthenticateResponseCode, plus DENIED (2).
	/// </summary>
	public static class Authenticate1_1ResponseCode
	{
		public const byte ACCEPTED = 0x00;
		public const byte REJECTED = 0x01;
		public const byte DENIED = 0x02;
	}

	public class Authenticate1_1Request : BearerRequestMessage
	{
		public ARRAY_BYTE aIdentity = new ARRAY_BYTE();
		public ARRAY_BYTE aChallenge = new ARRAY_BYTE();


		public Authenticate1_1Request()
		{
			this.classID = (byte)RemoteShellClassID.AUTHENTICATION1_1;
		}

		/// <summary>
		/// Fixed 40-byte layout: identity at offsets 0–19 and challenge at 20–39. Array.CopyTo
		/// throws if a converted field is longer than the room left from its offset.
		/// </summary>
		protected override byte[] __GetBytes()
		{
			int byteLen = 40;

			byte[] msgBytes = new byte[byteLen];

			aIdentity.Convert().CopyTo(msgBytes, 0);
			aChallenge.Convert().CopyTo(msgBytes, 20);

			return msgBytes;
		}

		/// <summary>
		/// Mirrors __GetBytes: it reads 20 bytes of identity, advances the index by 20, then reads
		/// 20 bytes of challenge.
		/// </summary>
		protected override void __Parse(byte[] data)
		{
			int index = 0;

			aIdentity.Parse(data, index, 20);
			index += 20;

			aChallenge.Parse(data, index, 20);
		}
	}

	public class Authenticate1_1Response : BearerResponseMessage
	{
		public ARRAY_BYTE aIdentity = new ARRAY_BYTE();
		public ARRAY_BYTE aChallenge = new ARRAY_BYTE();

		public UINT_8 ResponseCode = new UINT_8();

		public Authenticate1_1Response(Authenticate1_1Request req)
			: base(req)
		{
			this.classID = (byte)RemoteShellClassID.AUTHENTICATION1_1;
		}

		/// <summary>
		/// Repeats the request's 40-byte layout and appends the response code at offset 40, giving
		/// 41 bytes.
		/// </summary>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			int byteLen = 41;

			byte[] msgBytes = new byte[byteLen];

			aIdentity.Convert().CopyTo(msgBytes, 0);
			aChallenge.Convert().CopyTo(msgBytes, 20);

			ResponseCode.Convert().CopyTo(msgBytes, 40);

			return msgBytes;
		}

		/// <summary>
		/// Reads in the same order that GetBearerResponseMsgBytes writes: identity at 0, challenge
		/// at 20, code at 40.
		/// </summary>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			int index = 0;

			aIdentity.Parse(data, index, 20);
			index += 20;

			aChallenge.Parse(data, index, 20);
			index += 20;

			ResponseCode.Parse(data, index, 1);
		}
	}

	public class DisconnectRequest : BearerPostMessage
	{
		public DisconnectRequest()
		{
			this.classID = (byte)RemoteShellClassID.DISCONNECT_REQUEST;
		}

		/// <summary>
		/// Disconnect has no payload; this returns null rather than the empty array used by the
		/// other empty requests.
		/// </summary>
		protected override byte[] __GetBytes()
		{
			return null;
		}

		protected override void __Parse(byte[] data)
		{
		}
	}

	public class FeatureCapabilityRequest : BearerRequestMessage
	{
		public FeatureCapabilityRequest()
		{
			this.classID = (byte)RemoteShellClassID.FEATURE_CAPABILITY;
		}

		protected override byte[] __GetBytes()
		{
			byte[] msgBytes = new byte[0];
			return msgBytes;
		}

		protected override void __Parse(byte[] data)
		{
		}
	}

	public class FeatureCapabilityResponse : BearerResponseMessage
	{
		public STRING_ASCII capabilityList = new STRING_ASCII();

		public FeatureCapabilityResponse(FeatureCapabilityRequest request)
			: base(request)
		{
		}

		/// <summary>
		/// The buffer is sized from capabilityList.DataLength, so the payload is only the ASCII
		/// text, with no length prefix or terminator added here.
		/// </summary>
		protected override byte[] GetBearerResponseMsgBytes()
		{
			int byteLen = capabilityList.DataLength;

			byte[] msgBytes = new byte[byteLen];

			capabilityList.Convert().CopyTo(msgBytes, 0);

			return msgBytes;
		}

		/// <summary>
		/// With no length field, the whole array passed in is taken as the capability text.
		/// </summary>
		protected override void ParseBearerResponseMsg(byte[] data)
		{
			int index = 0;

			capabilityList.Parse(data, index, data.Length);
		}
	}

	/// <summary>
	/// XML shape of a feature-capability document. The defaults describe version 1.1,
	/// authentication required, and compression supported with an empty item list until entries are
	/// added.
	/// </summary>
	[Serializable]
	[System.Xml.Serialization.XmlRoot("feature-capability", IsNullable = true)]
	public class FeatureCapability
	{
		[System.Xml.Serialization.XmlAttribute("version")]
		public string Version = "1.1";

		[System.Xml.Serialization.XmlAttribute("auth-required")]
		public bool isAuthRequired = true;

		[System.Xml.Serialization.XmlAttribute("auth-mode")]
		public int AuthMode;

		[Serializable]
		public class Compression
		{
			[System.Xml.Serialization.XmlAttribute("supported")]
			public bool supported = true;

			[Serializable]
			public enum CompressionEnum
			{
				ZIP,
				GZIP
			}

			/// <summary>
			/// Each list entry is serialized as its own item element holding the enum name, for
			/// example ZIP.
			/// </summary>
			[System.Xml.Serialization.XmlElement("item")]
			public System.Collections.Generic.List<CompressionEnum> items = new System.Collections.Generic.List<CompressionEnum>();
		}

		[System.Xml.Serialization.XmlElement("compression")]
		public Compression compression = new Compression();
	}


	public class RemoteShellBearerMessageProcessor : IBearerMessageProcessor
	{
		/// <summary>
		/// Returns null on every failure. That covers an unknown class ID (logged), a known class
		/// ID with a message type not handled for it (not logged), and an exception such as a frame
		/// shorter than four bytes (logged).
		/// </summary>
		public BearerMessage ProcessMessage(byte[] data)
		{
			try
			{
				// Enum.Parse on the byte's decimal string accepts any number, even one with no
				// named member. An unmatched class ID therefore reaches the default case instead
				// of throwing.
				BearerMsgType msgType = (BearerMsgType)Enum.Parse(typeof(BearerMsgType), data[2].ToString(), true);
				RemoteShellClassID classId = (RemoteShellClassID)Enum.Parse(typeof(RemoteShellClassID), data[3].ToString(), true);

				switch (classId)
				{
					case RemoteShellClassID.DISCONNECT_REQUEST:
						if (msgType == BearerMsgType.POST) { DisconnectRequest drReq = new DisconnectRequest(); drReq.Parse(data); return drReq; }
						break;
					case RemoteShellClassID.AUTHENTICATION:
						if (msgType == BearerMsgType.GET) { AuthenticateRequest aReq = new AuthenticateRequest(); aReq.Parse(data); return aReq; }
						else if (msgType == BearerMsgType.RESPONSE) { AuthenticateResponse aRes = new AuthenticateResponse(null); aRes.Parse(data); return aRes; }
						break;
					case RemoteShellClassID.AUTHENTICATION1_1:
						if (msgType == BearerMsgType.GET) { Authenticate1_1Request aReq = new Authenticate1_1Request(); aReq.Parse(data); return aReq; }
						else if (msgType == BearerMsgType.RESPONSE) { Authenticate1_1Response aRes = new Authenticate1_1Response(null); aRes.Parse(data); return aRes; }
						break;
					case RemoteShellClassID.FEATURE_CAPABILITY:
						if (msgType == BearerMsgType.GET) { FeatureCapabilityRequest fcReq = new FeatureCapabilityRequest(); fcReq.Parse(data); return fcReq; }
						else if (msgType == BearerMsgType.RESPONSE) { FeatureCapabilityResponse fcRes = new FeatureCapabilityResponse(null); fcRes.Parse(data); return fcRes; }
						break;
					case RemoteShellClassID.SHELL_OUTPUT:
						if (msgType == BearerMsgType.POST) { ShellOutput so = new ShellOutput(); so.Parse(data); return so; }
						break;
					case RemoteShellClassID.SHELL_INPUT:
						if (msgType == BearerMsgType.POST) { ShellInput si = new ShellInput(); si.Parse(data); return si; }
						break;
					case RemoteShellClassID.SET_WIN_SIZE:
						if (msgType == BearerMsgType.POST) { SetWinSize sws = new SetWinSize(); sws.Parse(data); return sws; }
						break;
					default:
						Logger.Log("RemoteShellBearerMessageProcessor.ProcessMessage: Not Implemented: " + classId.ToString(), LogLevel.ERROR.ToString());
						return null;

				}
			}
			catch (Exception ex)
			{
				Logger.Log("RemoteShellBearerMessageProcessor.ProcessMessage: " + ex, LogLevel.EXCEPTION.ToString());
			}

			return null;
		}
	}

	public class ShellOutput : BearerPostMessage
	{
		private readonly STRING_UNICODE output;

		public ShellOutput()
		{
			this.classID = (byte)RemoteShellClassID.SHELL_OUTPUT;
			output = new STRING_UNICODE();
		}

		/// <summary>
		/// Output reads and writes the wrapped string's Data, so setting it changes what __GetBytes
		/// sends.
		/// </summary>
		public string Output
		{
			get { return output.Data; }
			set { output.Data = value; }
		}

		protected override byte[] __GetBytes()
		{
			// The payload is the Unicode string's converted bytes, with nothing around them.
			return output.Convert();
		}

		protected override void __Parse(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			output.Parse(data, 0, 0);
		}
	}

	public class ShellInput : BearerPostMessage
	{
		private readonly STRING_UNICODE input;

		public ShellInput()
		{
			this.classID = (byte)RemoteShellClassID.SHELL_INPUT;
			input = new STRING_UNICODE();
		}

		/// <summary>
		/// Input reads and writes the wrapped string's Data, which __GetBytes serializes.
		/// </summary>
		public string Input
		{
			get { return input.Data; }
			set { input.Data = value; }
		}

		protected override byte[] __GetBytes()
		{
			return input.Convert();
		}

		protected override void __Parse(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			input.Parse(data, 0, 0);
		}
	}

	public class SetWinSize : BearerPostMessage
	{
		private readonly UINT_16 rows;
		private readonly UINT_16 cols;

		public SetWinSize()
		{
			this.classID = (byte)RemoteShellClassID.SET_WIN_SIZE;
			rows = new UINT_16();
			cols = new UINT_16();
		}

		public ushort Rows
		{
			get { return rows.Data; }
			set { rows.Data = value; }
		}

		public ushort Cols
		{
			get { return cols.Data; }
			set { cols.Data = value; }
		}

		/// <summary>
		/// Four bytes: rows at offsets 0–1 and cols at 2–3. The byte order is whatever
		/// UINT_16.Convert produces.
		/// </summary>
		protected override byte[] __GetBytes()
		{
			byte[] msgBytes = new byte[4];

			Buffer.BlockCopy(rows.Convert(), 0, msgBytes, 0, 2);
			Buffer.BlockCopy(cols.Convert(), 0, msgBytes, 2, 2);

			return msgBytes;
		}

		protected override void __Parse(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			// Reads rows at offset 0 and cols at offset 2, matching __GetBytes.
			rows.Parse(data, 0);
			cols.Parse(data, 2);
		}
	}
}
