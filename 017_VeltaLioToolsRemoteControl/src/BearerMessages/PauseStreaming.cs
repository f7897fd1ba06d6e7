/*
 * Defines the request, response and post messages for pausing streaming, each carrying a 32-bit
 * display identifier. The response takes the request's display id when it is constructed. It
 * serializes a one-byte response code followed by that id. The request and response parse the id
 * only when enough bytes follow. The post message parses without a length check.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
  using VeltaLio.Tools.Messages;

  public class PauseStreamingRequest : BearerRequestMessage
  {
    private readonly INT_32 displayId;

    public PauseStreamingRequest()
    {
      this.classID  = (int)BearerMessageTypes.PauseStreaming;
      this.displayId = new INT_32();
    }

    public int DisplayId
    {
      get => this.displayId.Data;
      set => this.displayId.Data = value;
    }

    protected override byte[] __GetBytes()
    {
      return this.displayId.Convert();
    }

    protected override void __Parse(byte[] data)
    {
      // A null or short payload leaves DisplayId at its current value instead of parsing.
      if (data?.Length >= this.displayId.DataLength)
      {
        this.displayId.Parse(data);
      }
    }
  }

  public class PauseStreamingResponse : BearerResponseMessage
  {
    private readonly INT_32 displayId;

    public PauseStreamingResponse(PauseStreamingRequest req) : base(req)
    {
      this.displayId = new INT_32();
      // A null request yields display id 0.
      this.displayId.Data = req?.DisplayId ?? 0;
    }

    public ResponseCode Response { get; set; }

    public int DisplayId
    {
      get => this.displayId.Data;
      set => this.displayId.Data = value;
    }

    protected override byte[] GetBearerResponseMsgBytes()
    {
      // Byte 0 holds the response code and the display id follows from byte 1; if DataLength is 4,
      // the buffer is 5 bytes.
      var bytes = new byte[1 + this.displayId.DataLength];
      bytes[0] = (byte)this.Response;
      System.Buffer.BlockCopy(this.displayId.Convert(), 0, bytes, 1, this.displayId.DataLength);
      return bytes;
    }

    protected override void ParseBearerResponseMsg(byte[] data)
    {
      // The response code is read before any length check, so the payload must hold at least one
      // byte.
      this.Response = (ResponseCode)data[0];
      if (data.Length >= 1 + this.displayId.DataLength)
      {
        this.displayId.Parse(data, 1);
      }
    }
  }

  public class PauseStreamingPost : BearerPostMessage
  {
    private readonly INT_32 displayId;

    public PauseStreamingPost()
    {
      this.classID  = (int)BearerMessageTypes.PauseStreaming;
      this.displayId = new INT_32();
    }

    public int DisplayId
    {
      get => this.displayId.Data;
      set => this.displayId.Data = value;
    }

    protected override byte[] __GetBytes()
    {
      return this.displayId.Convert();
    }

    protected override void __Parse(byte[] data)
    {
      // There is no length guard here, so the payload is expected to hold the full id.
      this.displayId.Parse(data);
    }
  }
}
