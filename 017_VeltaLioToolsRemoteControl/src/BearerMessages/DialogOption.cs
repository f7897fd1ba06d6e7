/*
 * Each option combines DialogResult bits, e.g. YesNoCancel 14 is Yes 4 | No 8 | Cancel 2.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Dialog option
    /// </summary>
    public enum DialogOption : byte
    {
        None = 0,

        Ok = 1,

        OkCancel = 3,

        YesNo = 12,

        YesNoCancel = 14
    }
}
