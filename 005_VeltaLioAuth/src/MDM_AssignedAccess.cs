/*
 * Holds four string settings for an assigned-access record, each starting empty, plus a copy
 * constructor and a completeness check.
 */
namespace VeltaLio.Auth
{
    public class MDM_AssignedAccess
    {
        public string InstanceID = string.Empty;

        public string ParentID = string.Empty;

        public string KioskModeApp = string.Empty;

        public string Configuration = string.Empty;

        public MDM_AssignedAccess() { }

        /// <summary>
        /// Copies each field in turn; passing null throws a NullReferenceException on the first
        /// read.
        /// </summary>
        public MDM_AssignedAccess(MDM_AssignedAccess assignedAccess)
        {
            InstanceID = assignedAccess.InstanceID;
            ParentID = assignedAccess.ParentID;
            KioskModeApp = assignedAccess.KioskModeApp;
            Configuration = assignedAccess.Configuration;
        }

        /// <summary>
        /// Returns true only when all four fields are non-null and non-empty, so a newly built
        /// default instance counts as invalid.
        /// </summary>
        public bool isValid()
        {
            return !string.IsNullOrEmpty(InstanceID) &&
                !string.IsNullOrEmpty(ParentID) &&
                !string.IsNullOrEmpty(KioskModeApp) &&
                !string.IsNullOrEmpty(Configuration);
        }
    }
}
