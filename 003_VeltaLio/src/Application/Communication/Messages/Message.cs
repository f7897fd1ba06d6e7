namespace VeltaLio.Application.Communication.Messages
{
    /// <summary>
    /// A chat message between the UI and the session ("view.ui.chat").
    /// </summary>
    public class Message
    {
        public ushort From { get; set; }
        public ushort To { get; set; }
        public ushort MessageType { get; set; }
        public string MessageId { get; set; }
        public byte[] Payload { get; set; }
    }
}
