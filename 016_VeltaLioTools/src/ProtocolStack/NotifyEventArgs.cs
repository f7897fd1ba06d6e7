/*
 * Event data naming a module and an event number within it, both fixed when constructed.
 */
using System;

namespace VeltaLio.Tools.ProtocolStack
{
    public class NotifyEventArgs : EventArgs
    {
        public ushort ModuleId { get; }

        public int EventId { get; }

        public NotifyEventArgs(ushort moduleId, int eventId)
        {
            ModuleId = moduleId;
            EventId = eventId;
        }
    }
}
