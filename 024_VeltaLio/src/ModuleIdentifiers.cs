/*
 * Assigns 16-bit identifiers to the program's modules, grouped by high byte: device modules have
 * the top bit 0x8000 set, and the server, client-tool, client and database groups use 0x40, 0x41,
 * 0x42 and 0x43.
 */
namespace VeltaLio
{
    /// <summary>
    /// These are const fields, so their values are copied into calling code at compile time;
    /// changing one requires the callers to be rebuilt.
    /// </summary>
    public sealed class ModuleIdentifiers
    {
        public const ushort Default = 0x00;

        #region Device Module Identifiers

        /// <summary>
        /// Each device identifier shares its low byte with the matching client-tool identifier, for
        /// example 0x8001 and 0x4101 for remote control; this class assigns no 0x8005 or 0x8009.
        /// </summary>
        public const ushort DevApListener = 0x8000;
        public const ushort DevRemoteControl = 0x8001;
        public const ushort DevBannerNotification = 0x8002;
        public const ushort DevMobileDestkop = 0x8003;
        public const ushort DevSoftwareUpdateService = 0x8004;
        public const ushort DevFileManager = 0x8006;
        public const ushort DevApplicationStub = 0x8100;
        public const ushort DevDiagnostics = 0x8007;
        public const ushort DevClientLogging = 0x8008;
        public const ushort DevRemoteShell = 0x800A;

        #endregion

        #region Server Module Identifiers

        /// <summary>
        /// Server identifiers are not listed in numeric order, and SvrDataAccessProxy sits apart at
        /// 0x4017, so check for clashes by value, not by position, before adding one.
        /// </summary>
        public const ushort SvrConnectionProctor = 0x4000;
        public const ushort SvrSysAdmin = 0x4001;
        public const ushort SvrMgmtSvc = 0x4002;
        public const ushort SvrMgmtEntity = 0x4003;
        public const ushort SvrAnchor = 0x4004;
        public const ushort SvrSvcCordinator = 0x4005;
        public const ushort SvrMessagingEntity = 0x4006;
        public const ushort SvrDataTierProxy = 0x4007;
        public const ushort SvrDataAccessProxy = 0x4017;
        public const ushort SvrKBDepotSvc = 0x400B;
        public const ushort SvrZVC = 0x400C;
        public const ushort SvrAutomation = 0x400D;
        public const ushort SvrWfMgmtSvc = 0x4008;
        public const ushort SvrWfHost = 0x4009;
        public const ushort SvrWfHostProxy = 0x400A;

        #endregion

        #region Client-Tool Module Identifiers

        public const ushort ClientToolRemoteControl = 0x4101;
        public const ushort ClientToolBannerNotification = 0x4102;
        public const ushort ClientToolMobileDesktop = 0x4103;
        public const ushort ClientToolSoftwareUpdateService = 0x4104;
        public const ushort ClientToolFileManager = 0x4106;
        public const ushort ClientToolDiagnostics = 0x4107;
        public const ushort ClientToolLogging = 0x4108;
        public const ushort ClientToolRemoteShell = 0x410A;

        #endregion

        #region Client Module Identifiers

        public const ushort ClientAWC = 0x4201;

        #endregion

        #region Database Module Identifiers

        public const ushort ApAdminDB = 0x4300;
        public const ushort ApOpsDB = 0x4301;
        public const ushort ApReportsDB = 0x4302;

        #endregion
    }
}
