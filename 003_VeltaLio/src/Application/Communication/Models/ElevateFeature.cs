namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Data of "view.elevatefeature.userconsent": the feature the technician asks for and, in the
    /// UI's answer, the user's response.
    /// </summary>
    public class ElevateFeatureUserConsent
    {
        public ushort ToolId { get; set; }
        public int ReferenceId { get; set; }
        public int ElevateType { get; set; }
        public bool Response { get; set; }
    }

    /// <summary>
    /// Data of "rc.setsecuritynotification" from the UI.
    /// </summary>
    public class ElevateFeatureRequest
    {
        public string ElevateTypeText { get; set; }
    }

    /// <summary>
    /// Data of "rc.setsecuritynotification" on the generic pipe service.
    /// </summary>
    public class SecurityNotification
    {
        public string Notification { get; set; }
    }

    /// <summary>
    /// Data of "view.alertupdate".
    /// </summary>
    public class AlertUpdate
    {
        public byte AlertType { get; set; }
        public string Message { get; set; }
    }
}
