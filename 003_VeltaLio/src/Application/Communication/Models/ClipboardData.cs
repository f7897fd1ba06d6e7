using System.Collections.Generic;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;

namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Clipboard content sent by the UI ("view.clipboarddata"), and the formats the technician's
    /// side accepts ("view.getclipboardsupportedformats").
    /// </summary>
    public class ClipboardData
    {
        public ClipboardFormat DataFormat { get; set; }
        public string PlainText { get; set; }
        public string HtmlText { get; set; }
        public List<ClipboardFormat> ClipboardSupportedFormats { get; set; }
    }
}
