namespace VeltaLio.Diagnostics.Device
{
    /// <summary>
    /// The desktop session the Windows service reports: the newer form of SessionInfo, with the
    /// device SKU and the operating system name. A value type, so assigning it copies the fields;
    /// the MdmAssignedAccess object is shared by the copies.
    /// </summary>
    public struct DesktopSessionInfo
    {
        public DesktopSessionInfo(uint sessionId, string sid, MdmAssignedAccess mdmAssignedAccess, string currentUser, bool isLoggedOn, bool isLocked, bool isKioskEnabled, bool isKioskMode, bool isShellLauncherEnabled, int deviceSKU, string operatingSystemName)
        {
            SessionId = sessionId;
            Sid = sid;
            MdmAssignedAccess = mdmAssignedAccess;
            CurrentUser = currentUser;
            IsLoggedOn = isLoggedOn;
            IsLocked = isLocked;
            IsKioskEnabled = isKioskEnabled;
            IsKioskMode = isKioskMode;
            IsShellLauncherEnabled = isShellLauncherEnabled;
            DeviceSKU = deviceSKU;
            OperatingSystemName = operatingSystemName;
        }

        public uint SessionId { get; set; }

        public string Sid { get; set; }

        public MdmAssignedAccess MdmAssignedAccess { get; set; }

        public string CurrentUser { get; set; }

        public bool IsLoggedOn { get; set; }

        public bool IsLocked { get; set; }

        public bool IsKioskEnabled { get; set; }

        public bool IsKioskMode { get; set; }

        public bool IsShellLauncherEnabled { get; set; }

        public int DeviceSKU { get; set; }

        public string OperatingSystemName { get; set; }
    }
}
