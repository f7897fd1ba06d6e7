using VeltaLio.Application.Communication.Messages;

namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Tool state and prompts exchanged with the UI ("tool.created", "tool.closed", "view.event",
    /// the consent and PIN prompts and their answers, "tool.disconnect").
    /// </summary>
    public class Tool
    {
        public ushort ToolId { get; set; }
        public string Pin { get; set; }
        public int UserNotificationType { get; set; }
        public bool IsModal { get; set; }
        public bool IsUnAttendedMode { get; set; }
        public int Notification { get; set; }
        public int NotificationReferenceId { get; set; }
        /// <summary>
        /// The user's answer to a prompt, as the int of ModalDialogResponse.
        /// </summary>
        public int ModalDialogResponse { get; set; }
        public string SessionHandle { get; set; }
        public ParticipantsList Participants { get; set; }
        public int EventId { get; set; }
        public int ToolState { get; set; }
    }

    /// <summary>
    /// A display of the remote control tool; also the data of "device.pause" and "device.resume".
    /// </summary>
    public class Display
    {
        public int Id { get; set; }
        public bool IsPrimary { get; set; }
        public string Name { get; set; }
        public int State { get; set; }
    }
}
