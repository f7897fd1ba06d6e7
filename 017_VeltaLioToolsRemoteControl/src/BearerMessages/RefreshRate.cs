/*
 * The request carries a 16-bit unsigned refresh rate followed by a 32-bit display identifier. The
 * response echoes the request's display id after a one-byte response code. Request parsing accepts
 * a payload that holds only the refresh rate, in which case the display id keeps its prior value.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
  using VeltaLio.Tools.Messages;

  public class RefreshRateRequest : BearerRequestMessage
  {
    private readonly UINT_16 refreshRate;
    private readonly INT_32 displayId;
    
    public RefreshRateRequest()
    {
      this.classID  = (int)BearerMessageTypes.RefreshRate;
      this.refreshRate = new UINT_16();
      this.displayId = new INT_32();
    }

    public ushort RefreshRate
    {
      get => this.refreshRate.Data;
      set => this.refreshRate.Data = value;
    }

    public int DisplayId
    {
      get => this.displayId.Data;
      set => this.displayId.Data = value;
    }

    protected override byte[] __GetBytes()
    {
      // The refresh rate comes first and the display id starts right after it, matching the offset
      // used in __Parse.
      var bytes = new byte[refreshRate.DataLength + displayId.DataLength];
      System.Buffer.BlockCopy(this.refreshRate.Convert(), 0, bytes, 0, this.refreshRate.DataLength);
      System.Buffer.BlockCopy(this.displayId.Convert(), 0, bytes, this.refreshRate.DataLength, this.displayId.DataLength);
      return bytes;
    }

    protected override void __Parse(byte[] data)
    {
      // The refresh rate is read unconditionally, so the payload must cover at least its length.
      this.refreshRate.Parse(data, 0);
      if (data.Length >= this.refreshRate.DataLength + this.displayId.DataLength)
      {
        this.displayId.Parse(data, this.refreshRate.DataLength);
      }
    }
  }

  public class RefreshRateResponse : BearerResponseMessage
  {
    private readonly INT_32 displayId;
    public RefreshRateResponse(RefreshRateRequest req) : base(req)
    {
      this.displayId = new INT_32();
      // A null request leaves the display id as 0.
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
      // Byte 0 is the response code and the display id follows at offset 1.
      var bytes = new byte[1 + displayId.DataLength];
      bytes[0] = (byte)Response;
      System.Buffer.BlockCopy(this.displayId.Convert(), 0, bytes, 1, this.displayId.DataLength);
      return bytes;
    }

    protected override void ParseBearerResponseMsg(byte[] data)
    {
      // At least one byte is required, and the display id is parsed only when the full id fits
      // after the code.
      this.Response = (ResponseCode)data[0];
      if (data.Length >= 1 + this.displayId.DataLength)
      {
        this.displayId.Parse(data, 1);
      }
    }    
  }
}
