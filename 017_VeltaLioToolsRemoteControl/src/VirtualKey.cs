/*
 * Byte-sized virtual key codes in two ranges: navigation keys from 0 to 10, then further keys from
 * 128 to 162.
 */
namespace VeltaLio.Tools.RemoteControl
{
    /// <summary>
    /// Virtual Keys.
    /// </summary>
    public enum VirtualKey : byte
    {
        VK_Nav_LSK = 0,

        VK_Nav_RSK = 1,

        VK_Nav_Up = 2,

        VK_Nav_Down = 3,

        VK_Nav_Left = 4,

        VK_Nav_Right = 5,

        VK_Nav_Center = 6,

        VK_Nav_Home = 7,

        VK_Nav_Back = 8,

        VK_Nav_Talk = 9,

        VK_Nav_End = 10,

        /// <summary>
        /// The Ctrl group starts at 128, the first value with the byte's top bit set, and runs
        /// through 135.
        /// </summary>
        VK_Ctrl_Enter = 128,

        VK_Ctrl_Back = 129,

        VK_Ctrl_Tab = 130,

        VK_Ctrl_Esc = 131,

        VK_Ctrl_Delete = 132,

        VK_Ctrl_End = 133,

        VK_Ctrl_PageUp = 134,

        VK_Ctrl_PageDown = 135,

        /// <summary>
        /// Values 136 to 139 are unassigned, and the single keys that follow run without gaps from
        /// 140 to 162.
        /// </summary>
        VK_Ctrl = 140,

        VK_Shift = 141,

        VK_Alt = 142,

        VK_Search = 143,

        VK_Symbol = 144,

        VK_Space = 145,

        VK_Zero = 146,

        VK_Dollar = 147,

        VK_Loudspeaker = 148,

        VK_VolUp = 149,

        VK_VolDown = 150,

        VK_Power = 151,

        VK_Camera = 152,

        VK_App_Switch = 153,

        VK_Nav_Calendar = 154,

        VK_Nav_Contact = 155,

        VK_Nav_Mail = 156,

        VK_Comma = 157,

        VK_Dot = 158,

        VK_RightFunc = 159,

        VK_UpArrow = 160,

        VK_Chr = 161,

        /// <summary>
        /// At 162 this is the highest value, well under the byte limit of 255.
        /// </summary>
        VK_SingleQuote = 162
    }
}
