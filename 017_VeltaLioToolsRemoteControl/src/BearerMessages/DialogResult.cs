/*
 * Each result is a single bit, 1, 2, 4 or 8, so DialogOption values can combine them.
 */
namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Dialog result
    /// </summary>
    public enum DialogResult : byte
    {
        None = 0,

        Ok = 1,

        Cancel = 2,

        Yes = 4,

        No = 8
    }
}
