namespace VeltaLio.Application.Communication.Messages
{
    /// <summary>
    /// A session participant, as listed by the session's participants node.
    /// </summary>
    public class Participant
    {
        public ushort Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The session's participants and the one in control ("view.ui.participants").
    /// </summary>
    public class ParticipantsList
    {
        public Participant[] List { get; set; }
        public ushort Activecontroller { get; set; }
    }
}
