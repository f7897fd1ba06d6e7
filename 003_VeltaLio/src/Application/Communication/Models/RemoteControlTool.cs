using System.Collections.Generic;
using VeltaLio.Device.Tools;

namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// The remote control tool's displays and streaming state ("rc.getdisplays",
    /// "rc.activedisplayid", "rc.persistentnotification").
    /// </summary>
    public class RemoteControlTool : Tool
    {
        /// <summary>
        /// Takes the tool's module id and session; null leaves them unset, as when the UI reads the
        /// message back.
        /// </summary>
        public RemoteControlTool(IRemoteControlClientTool tool)
        {
            ToolId = tool?.ModuleId ?? 0;
            SessionHandle = tool?.SessionHandle;
        }

        public List<Display> Displays { get; set; } = new List<Display>();
        public int ActiveDisplayId { get; set; }
        public string DisplayName { get; set; }
        public StreamingState StreamingState { get; set; }
        public int DisplayId { get; set; }
    }
}
