/*
 * The ping request carries a server timestamp. The response carries the server timestamp followed
 * directly by the client timestamp. Parsing finds ClientTime at an offset equal to
 * ServerTime.DataLength, so the DATETIME length fixes the layout.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
  using VeltaLio.Tools.Messages;

  public class PingRequest : BearerRequestMessage
  {
    public readonly DATETIME ServerTime = new DATETIME();
    
    public PingRequest()
    {
      this.classID = (int)BearerMessageTypes.Ping;
    }
    
    protected override byte[] __GetBytes()
    {
      var bytes = new byte[this.ServerTime.DataLength];
      this.ServerTime.Convert().CopyTo(bytes, 0);
      return bytes;
    }

    protected override void __Parse(byte[] data)
    {
      this.ServerTime.Parse(data, 0, 0);
    }
  }
  
  public class PingResponse : BearerResponseMessage
  {
    public readonly DATETIME ServerTime = new DATETIME();
    public readonly DATETIME ClientTime = new DATETIME();    

    /// <summary>
    /// Only the request is passed to the base, and both timestamps start as fresh DATETIME
    /// instances rather than copies of the request's values.
    /// </summary>
    public PingResponse(PingRequest req) : base(req)
    {
    }

    protected override byte[] GetBearerResponseMsgBytes()
    {
      byte[] bytes = null;

      // ServerTime fills the first ServerTime.DataLength bytes and ClientTime follows immediately,
      // which is the same offset ParseBearerResponseMsg reads ClientTime from.
      bytes = new byte[this.ServerTime.DataLength + this.ClientTime.DataLength];
      System.Buffer.BlockCopy(this.ServerTime.Convert(), 0, bytes, 0, this.ServerTime.DataLength);
      System.Buffer.BlockCopy(this.ClientTime.Convert(), 0, bytes, this.ServerTime.DataLength, this.ClientTime.DataLength);
      
      return bytes;
    }

    protected override void ParseBearerResponseMsg(byte[] data)
    {
      this.ServerTime.Parse(data, 0, 0);
      this.ClientTime.Parse(data, this.ServerTime.DataLength, 0);
    }
  }
}
