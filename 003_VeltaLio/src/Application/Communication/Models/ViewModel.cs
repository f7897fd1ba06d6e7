using System.Collections.Generic;

namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Reply of "device.masterdata": everything the UI needs to draw itself, including a prompt that
    /// is still waiting for an answer.
    /// </summary>
    public class ViewModel
    {
        public DeviceView Device { get; set; }
        public IEnumerable<ushort> ConnectedTools { get; set; }
        public bool IsInSession { get; set; }
        public bool IsToolSuspend { get; set; }
        public int Notification { get; set; }
        public int NotificationReferenceId { get; set; }
        public ushort ModuleId { get; set; }
        public bool HasPrivacyPolicyShown { get; set; }
        public bool ShowProxy { get; set; }
        public int ProxyReferenceId { get; set; }
        public bool IsUnAttendedMode { get; set; }
        public LogStatus LogStatus { get; set; }
    }

    /// <summary>
    /// The device part of ViewModel.
    /// </summary>
    public class DeviceView
    {
        public string AlternateIdentifer { get; set; }
        public string AnchorUrl { get; set; }
        public string DeviceIdentifier { get; set; }
        public string EMMID { get; set; }
        public bool IsEnrolled { get; set; }
    }
}
