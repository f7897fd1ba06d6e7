namespace VeltaLio.Application.Communication
{
    /// <summary>
    /// This class contains all the UIToAgent IPC actions that needs to be listened by VeltaLio Viewer
    /// </summary>
    public static class ViewActions
    {
        /// <summary>
        /// This message is send when the device is master 
        /// </summary>
        public const string UI_MasterData = "device.masterdata";

        /// <summary>
        /// Notifies that the device is enrolled.
        /// </summary>
        public const string UI_Enroll = "device.enroll";

        /// <summary>
        /// Notifies that the device is unenrolled.
        /// </summary>
        public const string UI_UnEnroll = "device.unenroll";

        /// <summary>
        /// Request the UI to load the tools.
        /// </summary>
        public const string UI_LoadTools = "device.loadtool";

        /// <summary>
        /// Connect to a new connection id
        /// </summary>
        public const string UI_Connect = "device.connect";

        /// <summary>
        /// Tool is created
        /// </summary>
        public const string UI_ToolCreated = "tool.created";

        /// <summary>
        /// Tool has closed
        /// </summary>
        public const string UI_ToolClosed = "tool.closed";

        /// <summary>
        /// Notifies that there is a change in the viewer session status
        /// </summary>
        public const string UI_SessionStateChanged = "sessionstate.changed";

        /// <summary>
        /// This message has common events casted to the viewer from the engine.
        /// </summary>
        public const string UI_Event = "view.event";

        /// <summary>
        /// Gets the displays for this device.
        /// </summary>
        public const string UI_GetDisplays = "rc.getdisplays";

        /// <summary>
        /// Gets the active display identifier for this device.
        /// </summary>
        public const string UI_GetActiveDisplayId = "rc.activedisplayid";

        /// <summary>
        /// Requests the UI to close the connection with the device.
        /// </summary>
        public const string UI_Disconnect = "tool.disconnect";

        /// <summary>
        /// Pause access to this device
        /// This is called after we detect some event on the device
        /// for example if user locks the device/changes desktop etc
        /// </summary>
        public const string UI_Pause = "device.pause";

        /// <summary>
        /// Resume access to this device
        /// </summary>
        public const string UI_Resume = "device.resume";

        /// <summary>
        /// Communication message to show the toastrtn
        /// </summary>
        public const string UI_PersistentNotification = "rc.persistentnotification";

        /// <summary>
        /// Communication message to set the security warning
        /// </summary>
        public const string UI_SetSecurityNotification = "rc.setsecuritynotification";

        /// <summary>
        /// Communication message to Clear the security warning message
        /// </summary>
        public const string UI_ClearSecurityNotification = "rc.clearsecuritynotification";

        /// <summary>
        /// Status of enrolldevice 
        /// </summary>
        public const string UI_EnrollmentStatusChange = "view.enrollment.statuschange";

        /// <summary>
        /// Connected tools
        /// </summary>
        public const string UI_ConnectedTools = "view.connectedtools";

        /// <summary>
        /// Pin prompt (UnEnroll or Enroll)
        /// </summary>
        public const string UI_PinPrompt = "view.pinprompt";

        /// <summary>
        /// Show the pop up to get the user consent.
        /// </summary>
        public const string UI_PrivacyScreenWithUserConsent = "view.privacyscreenwithuserconsent";

        /// <summary>
        /// Show the pop up to get the user privacy notifications.
        /// </summary>
        public const string UI_PrivacyScreenWithoutUserConsent = "view.privacyscreenwithoutuserconsent";

        /// <summary>
        /// Show the pop up to get the user consent.
        /// </summary>
        public const string UI_ServiceRequestUserConsentScreen = "view.servicerequestuserconsentscreen";

        /// <summary>
        /// Show the pop up to get the user privacy notifications.
        /// </summary>
        public const string UI_ServiceNotificationWithoutUserConsentScreen = "view.servicenotificationwithoutuserconsentscreen";

        /// <summary>
        /// Show the pop up to get user consent for elevate feature.
        /// </summary>
        public const string UI_ElevateFeatureUserConsent = "view.elevatefeature.userconsent";

        /// <summary>
        /// UI AlertUpdates 
        /// </summary>
        public const string UI_AlertUpdate = "view.alertupdate";

        /// <summary>
        /// UI to Status Messages
        /// </summary>
        public const string UI_Status_Message = "view.statusmessage";

        /// <summary>
        /// UI to IUnderstand acknowledge
        /// </summary>
        public const string UI_IUnderstand = "view.ui.iunderstand";

        /// <summary>
        /// UI to set/get proxy
        /// </summary>
        public const string UI_Proxy = "view.ui.proxy";

        /// <summary>
        /// Like the other actions, this value is matched as written, so it must stay the same in
        /// every listener.
        /// </summary>
        public const string UI_GetLatestLocalePrivacy = "view.ui.getlatestlocaleprivacy";

        /// <summary>
        /// White board events
        /// </summary>
        public const string UI_WhiteBoard = "rc.whiteboard";

        /// <summary>
        /// Is it first run of the application after enrollment
        /// </summary>
        public const string UI_IsFirstRun = "isfirstrun";

        /// <summary>
        /// Show the uninstall consent
        /// </summary>
        public const string UI_ShowUninstallConsent = "view.showuninstallconsent";

        /// <summary>
        /// Gets called to update DB 
        /// Also gets used on the Audit page 
        /// </summary>
        public const string UI_UpdateAuditEventRecord = "view.ui.updateauditeventrecord";

        /// <summary>
        /// UI_RegisterAuditLogEvent
        /// </summary>
        public const string UI_RegisterAuditLogEvent = "view.ui.registerauditlogevent";

        /// <summary>
        /// UI_UnRegisterAuditLogEvent
        /// </summary>
        public const string UI_UnRegisterAuditLogEvent = "view.ui.unregisterauditlogevent";

        /// <summary>
        /// UI_GetLogsFolder
        /// </summary>
        public const string UI_GetLogsFolder = "view.ui.getlogsfolder";

        /// <summary>
        /// UI_GetLogFile
        /// </summary>
        public const string UI_GetLogFile = "view.ui.getlogfile";

        /// <summary>
        /// UI_Eligibility
        /// </summary>
        public const string UI_Eligibility = "view.ui.eligibility";

        /// <summary>
        /// UI to sync the participants details
        /// </summary>
        public const string UI_ParticipantsList = "view.ui.participants";

        /// <summary>
        /// UI to sync chat History
        /// </summary>
        public const string UI_Chat = "view.ui.chat";

        /// <summary>
        /// Set LogStatus
        /// </summary>
        public const string UI_SetLogStatus = "view.setlogstatus";

        /// <summary>
        /// Get LogStatus
        /// </summary>
        public const string UI_GetLogStatus = "view.getlogstatus";

        /// <summary>
        /// Export Log files
        /// </summary>
        public const string UI_ExportLogFiles = "view.exportlogfiles";

        /// <summary>
        /// Get clipboard for synchronization while exiting the console for sync
        /// Normally you just need the get message as you would return the data
        /// Use it when you have big chunk of data being sent
        /// </summary>
        public const string UI_ClipboardData = "view.clipboarddata";

        /// <summary>
        /// Ask UI to let us know what clipboard formats is supported
        /// </summary>
        public const string UI_GetClipboardSupportedFormats = "view.getclipboardsupportedformats";
    }
}
