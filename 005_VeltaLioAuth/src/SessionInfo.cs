/*
 * Groups one session's state into a single value type: a numeric session ID, a SID, the current
 * user, an assigned-access record and five status flags.
 */
namespace VeltaLio.Auth
{
    public struct SessionInfo
    {
        public uint sessionID;

        public string sid;

        /// <summary>
        /// MDM_AssignedAccess is a class, so copies of this struct share one referenced object.
        /// </summary>
        public MDM_AssignedAccess mdmAssignedAccess;

        public string currentUser;

        public bool isLoggedOn;

        public bool isLocked;

        public bool isKioskEnabled;

        public bool isKioskMode;

        public bool isShellLauncherEnabled;

        /// <summary>
        /// Sets every field, leaving none at its default value.
        /// </summary>
        public SessionInfo(uint _sessionId, string _sid, MDM_AssignedAccess _mdmAssignedAccess, string _currentUser, bool _isLoggedOn, bool _isLocked, bool _isKioskEnabled, bool _isKioskMode, bool _isShellLauncherEnabled)
        {
            sessionID = _sessionId;
            sid = _sid;
            mdmAssignedAccess = _mdmAssignedAccess;
            currentUser = _currentUser;
            isLocked = _isLocked;
            isLoggedOn = _isLoggedOn;
            isKioskEnabled = _isKioskEnabled;
            isKioskMode = _isKioskMode;
            isShellLauncherEnabled = _isShellLauncherEnabled;
        }
    }
}
