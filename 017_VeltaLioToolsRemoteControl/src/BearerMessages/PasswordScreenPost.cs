/*
 * Carries one byte as the whole post payload. It is exposed as a PasswordFieldState through a byte
 * cast in each direction.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
  using VeltaLio.Tools.Messages;

  public class PasswordScreenPost : BearerPostMessage
  {
    private readonly UINT_8 passwordField = new UINT_8();

    public PasswordScreenPost()
    {
      this.classID = (int)BearerMessageTypes.PasswordScreenPost;
    }

    public PasswordFieldState PasswordField
    {
      get => (PasswordFieldState)this.passwordField.Data;
      set => this.passwordField.Data = (byte)value;
    }

    protected override byte[] __GetBytes()
    {
      return this.passwordField.Convert();
    }

    protected override void __Parse(byte[] data)
    {
      // Parses from offset zero over the full payload length.
      this.passwordField.Parse(data, 0, data.Length);
    }
  }
}
