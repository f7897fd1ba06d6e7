/*
 * The request sends an ASCII survey string as its entire payload, and the response returns a
 * 32-bit unsigned result code. Each side serializes its single field directly and parses it from
 * offset zero over the whole payload length.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
  using VeltaLio.Tools.Messages;

  public class PostSessionSurveyRequest : BearerRequestMessage
  {
    public readonly STRING_ASCII SurveyURL = new STRING_ASCII();    
    public PostSessionSurveyRequest()
    {
      this.classID = (int)BearerMessageTypes.PostSessionSurvey;
    }

    protected override byte[] __GetBytes()
    {
      return this.SurveyURL.Convert();
    }

    protected override void __Parse(byte[] data)
    {
      this.SurveyURL.Parse(data, 0, data.Length);
    }
  }

  public class PostSessionSurveyResponse : BearerResponseMessage
  {
    public readonly UINT_32 ResultCode = new UINT_32();
    /// <summary>
    /// The request only goes to the base, and no survey data is copied into the response.
    /// </summary>
    public PostSessionSurveyResponse(PostSessionSurveyRequest request) : base(request)
    {
    }
    protected override byte[] GetBearerResponseMsgBytes()
    {
      return this.ResultCode.Convert();
    }

    protected override void ParseBearerResponseMsg(byte[] data)
    {
      this.ResultCode.Parse(data, 0, data.Length);
    }
  }
}
