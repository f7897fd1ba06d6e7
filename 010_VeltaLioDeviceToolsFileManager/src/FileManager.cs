/*
 * Serves file-management requests from a remote peer. Each incoming bearer message is routed by
 * its class ID to a handler, which does the file-system work through a helper chosen once per
 * platform and then sends a response back. The constructor picks the helper: IpcFileManagerHelper
 * on Linux, DirectFileManagerHelper elsewhere. Listings, create, delete, rename, transfer sessions
 * and compression jobs all go through that helper. Transfers and compressions are keyed by
 * SessionID: a start request opens the work on the helper, and later segment, commit, resume and
 * abort requests refer to it by that ID. Link and disconnect callbacks raise the StateChanged and
 * Event notifications and raise or drop process elevation.
 */
namespace VeltaLio.Device.Tools.FileManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using VeltaLio.Application.Localization;
    using VeltaLio.Device.Sys;
    using VeltaLio.Diagnostics;
    using VeltaLio.Diagnostics.Audit;
    using VeltaLio.Serialization;
    using VeltaLio.Tools.FileManager.BearerMessages;
    using VeltaLio.Tools.Messages;
    using VeltaLio.Tools.ProtocolStack;
    using VeltaLio.Utils;
    using FeatureCapability = VeltaLio.Tools.FileManager.BearerMessages.FeatureCapability;

    /// <summary>
    /// Implements IClientTool. The constructor is private, so in the code shown the only way to
    /// create an instance is through the factory lambda that Register adds to ClientToolFactory.
    /// </summary>
    public class FileManager: IClientTool
    {
        /// <summary>
        /// Localization keys, not display text. Each is passed to
        /// InternationalizationManager.GetPropertyValue when an audit message is built.
        /// LogLevelDebug is the level string given to Logger.Log.
        /// </summary>
        private const string OperationCreate = "Create";
        private const string OperationDownload = "Download";
        private const string StatusInitiated = "Initiated";
        private const string StatusFailed = "Failed";
        private const string LogLevelDebug = "DEBUG";

        /// <summary>
        /// Keys into the per-instance EventHandlerList. They are compared by object identity, so
        /// one static key per event is enough even though every instance keeps its own list.
        /// </summary>
        private static readonly object STATE_CHANGED_EVENT = new ();
        private static readonly object NOTIFY_EVENT = new ();
        /// <summary>
        /// Set once in the constructor and used by nearly every handler. It is disposed by
        /// DisconnectAsync, Dispose and OnClose, so it may be disposed more than once when more
        /// than one of these runs.
        /// </summary>
        private readonly IFileManagerHelper fmHelper;

        /// <summary>
        /// The helper is created first and receives this instance while toolManager, SysSecurity
        /// and handlers are still unset. At that moment IsActive reads false and SessionHandle
        /// reads null.
        /// </summary>
        private FileManager(IClientToolManager toolManager, ISecurity security)
        {
            // The platform is checked once here. The helper cannot be swapped later because
            // fmHelper is readonly.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Logger.LogWarning(nameof(FileManager), nameof(FileManager), "Using IPC FileManager Helper on Linux");
                this.fmHelper = new IpcFileManagerHelper(this);
            }
            else
            {
                Logger.LogWarning(nameof(FileManager), nameof(FileManager), "Using Direct FileManager Helper on non-Linux");
                this.fmHelper = new DirectFileManagerHelper(this);
            }

            // The tool manager is the channel for every outgoing message. SendAsync,
            // SendAlertAsync, SendSignalAsync and the pass-through properties all read it.
            this.toolManager = toolManager;
            this.SysSecurity = security;
            // Created here, and NotifyEvent and NotifyStateChanged dereference it with the
            // null-forgiving operator. Raising an event therefore requires the constructor to have
            // finished.
            this.handlers = new EventHandlerList();
        }

        /// <summary>
        /// Stored in the EventHandlerList under STATE_CHANGED_EVENT. It is raised through
        /// NotifyStateChanged by both OnLinkUp and OnLinkDown, with EventArgs.Empty.
        /// </summary>
        public event EventHandler StateChanged
        {
            add
            {
                this.handlers.AddHandler(STATE_CHANGED_EVENT, value);
            }

            remove
            {
                this.handlers.RemoveHandler(STATE_CHANGED_EVENT, value);
            }
        }

        /// <summary>
        /// Stored under NOTIFY_EVENT. Each raise carries the current ModuleId and one of the
        /// FileManagerEventIds values used in this class: Connected, Disconnect, LinkUp or
        /// LinkDown.
        /// </summary>
        public event EventHandler<NotifyEventArgs>? Event
        {
            add
            {
                this.handlers.AddHandler(NOTIFY_EVENT, value);
            }

            remove
            {
                this.handlers.RemoveHandler(NOTIFY_EVENT, value);
            }
        }

        /// <summary>
        /// Reads through to the tool manager and gives null when there is none. ModuleId falls back
        /// to 0 and IsActive to false the same way.
        /// </summary>
        public string? SessionHandle => this.toolManager?.SessionHandle;

        public ushort ModuleId => this.toolManager?.ModuleId ?? 0;

        public bool IsActive => this.toolManager?.IsActive ?? false;

        /// <summary>
        /// Comes from the security delegate given to Register. HandleCreate uses it, through
        /// null-conditional access, to report newly created paths.
        /// </summary>
        public ISecurity? SysSecurity { get; private set; }

        /// <summary>
        /// Unlike SendAsync, it neither checks IsActive nor catches exceptions. A missing tool
        /// manager or a failed send surfaces to the caller; from HandleFeatureCapability that
        /// caller is OnMessageReceived's catch.
        /// </summary>
        public async Task<bool> SendAlertAsync(int alertCode)
        {
            return await this.toolManager!.SendAlertCodeAsync(alertCode);
        }

        /// <summary>
        /// Same contract as SendAlertAsync: it needs a tool manager, and failures propagate instead
        /// of being logged.
        /// </summary>
        public async Task<bool> SendSignalAsync(SignalMessage signalMessage)
        {
            return await this.toolManager!.SendSignalAsync(signalMessage);
        }

        /// <summary>
        /// Returns a new processor on every call, so no processor state is shared between callers.
        /// </summary>
        public IBearerMessageProcessor CreateBearerMessageProcessor()
        {
            return new FileManagerBearerMessageProcessor();
        }

        /// <summary>
        /// Adds a constructor lambda to ClientToolFactory under the fixed ID 32774. The security
        /// delegate runs once per created FileManager, so each instance gets whatever ISecurity the
        /// delegate returns at that moment.
        /// </summary>
        public static void Register(Func<ISecurity> security)
        {
            ClientToolFactory.Register(
                32774,
                (IClientToolManager m) =>
                {
                    return new FileManager(m, security());
                });
        }

        /// <summary>
        /// Both fields are declared nullable but are assigned unconditionally in the constructor.
        /// </summary>
        private IClientToolManager? toolManager;
        private EventHandlerList? handlers;

        /// <summary>
        /// Looks up the stored delegate and casts it. With no subscribers the lookup yields null
        /// and nothing is invoked. An exception from a subscriber stops the rest of the multicast
        /// invocation, but here it is only logged, so callers such as DisconnectAsync carry on.
        /// </summary>
        private void NotifyEvent(int eventId)
        {
            try
            {
                (this.handlers![NOTIFY_EVENT] as EventHandler<NotifyEventArgs>)?.Invoke(this, new NotifyEventArgs(this.ModuleId, eventId));
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(NotifyEvent), ex);
            }
        }

        /// <summary>
        /// Same pattern as NotifyEvent for StateChanged. A failing subscriber is logged and never
        /// breaks the link callbacks that raise this event.
        /// </summary>
        private void NotifyStateChanged()
        {
            try
            {
                (this.handlers![STATE_CHANGED_EVENT] as EventHandler)?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(NotifyStateChanged), ex);
            }
        }

        /// <summary>
        /// Task.Yield returns control to the caller before any work is done. If the tool manager is
        /// inactive it is disposed. If it is active, a DisconnectRequest is sent and the tool
        /// manager is left alive. Both paths then raise Disconnect and dispose the helper.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await Task.Yield();
            if (!this.IsActive)
            {
                this.toolManager?.Dispose();
            }
            else
            {
                var msg = new DisconnectRequest();
                // SendAsync swallows send errors, so a failed send still leads to the notification
                // and the helper disposal below.
                await this.SendAsync(msg);
            }

            this.NotifyEvent(FileManagerEventIds.Disconnect);

            this.fmHelper?.Dispose();
        }

        /// <summary>
        /// Sends nothing when the tool manager is missing or inactive, and any send exception is
        /// only logged. The caller cannot tell whether the message went out. Every handler response
        /// passes through here.
        /// </summary>
        internal async Task SendAsync(BearerMessage msg)
        {
            try
            {
                if (this.IsActive && this.toolManager != null)
                {
                    await this.toolManager.SendAsync(msg);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(SendAsync), ex);
            }
        }

        /// <summary>
        /// Drops process elevation before disposing the helper. The tool manager itself is not
        /// disposed on this path.
        /// </summary>
        public void Dispose()
        {
            ProcessElevationUtil.Drop();
            fmHelper?.Dispose();
        }

        /// <summary>
        /// Disposes the helper, then writes a debug log line. The tool manager and elevation are
        /// not touched here.
        /// </summary>
        public void OnClose()
        {
            this.fmHelper?.Dispose();

            Logger.Log(
                $"{nameof(FileManager)}.{nameof(this.OnClose)}",
                LogLevelDebug);
        }

        /// <summary>
        /// Subscribers see StateChanged before the LinkDown event. The finally block drops
        /// elevation even if logging throws; the notifications cannot throw, since they catch
        /// internally.
        /// </summary>
        public void OnLinkDown()
        {
            try
            {
                Logger.Log(
                    $"{nameof(FileManager)}.{nameof(this.OnLinkDown)}",
                    LogLevelDebug);

                this.NotifyStateChanged();

                this.NotifyEvent(FileManagerEventIds.LinkDown);
            }
            finally
            {
                ProcessElevationUtil.Drop();
            }
        }

        /// <summary>
        /// Mirrors OnLinkDown with the LinkUp event id, except that the finally block elevates the
        /// process instead of dropping it.
        /// </summary>
        public void OnLinkUp()
        {
            try
            {
                Logger.Log(
                    $"{nameof(FileManager)}.{nameof(this.OnLinkUp)}",
                    LogLevelDebug);

                this.NotifyStateChanged();

                this.NotifyEvent(FileManagerEventIds.LinkUp);
            }
            finally
            {
                ProcessElevationUtil.Elevate();
            }
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first incomplete await, so the
        /// handling of one message can overlap the next. No exception can be observed by the
        /// caller, hence the outer catch around everything, including the first log call.
        /// </summary>
        public async void OnMessageReceived(BearerMessage msg)
        {
            try
            {
                // Every message except the feature-capability request is logged at information
                // level before dispatch.
                if (msg.ClassID != (ushort)FileManagerClassID.CLSID_FileManagerFeatureCapabilityService)
                {
                    Logger.LogInformation(nameof(FileManager), nameof(this.OnMessageReceived), $"{msg}");
                }

                try
                {
                    // A ClassID with no matching enum member falls to the default case. A message
                    // whose runtime type does not match the cast for its ClassID throws
                    // InvalidCastException, which the inner catch logs; no response is sent then.
                    switch ((FileManagerClassID)msg.ClassID)
                    {
                        case FileManagerClassID.CLSID_FileManagerFeatureCapabilityService:
                            // ConfigureAwait(false) lets each handler's continuation run without
                            // returning to any captured synchronization context. The finally log
                            // below may therefore run on a thread-pool thread.
                            await this.HandleFeatureCapability((FeatureCapabilityRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerGetSystemDriveService:
                            await this.HandleGetSystemDrive((GetSystemDrivesRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerGetHomePathService:
                            await this.HandleGetHomePath((GetHomePathRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerListService:
                            await this.HandleList((ListRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerListExService:
                            await this.HandleListEx((ListExRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCreateService:
                            await this.HandleCreate((CreateRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerDeleteService:
                            await this.HandleDelete((DeleteRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerRenameService:
                            await this.HandleRename((RenameRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCopyLocalService:
                            await this.HandleCopyLocal((FileCopyLocalRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCopyAbortService:
                            await this.HandleFileCopyAbort((FileCopyAbortRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCopyCommitService:
                            await this.HandleFileCopyCommit((FileCopyCommitRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerResumeService:
                            await this.HandleFileCopyResume((FileCopyResumeRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerSegmentService:
                            await this.HandleFileSegment((FileSegmentRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerGetFileService:
                            await this.HandleGetFile((GetFileRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerPutFileService:
                            await this.HandlePutFile((PutFileRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCompressionService:
                            await this.HandleCompression((CompressionRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCompressionExService:
                            await this.HandleCompressionEx((CompressionExRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCompressionAbortService:
                            await this.HandleCompressionAbort((CompressionAbortRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerCompressionResumeService:
                            await this.HandleCompressionResume((CompressionResumeRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerDisconnectService:
                            await this.HandleDisconnectRequest((DisconnectRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerAuthenticateService:
                            await this.HandleAuthentication((AuthenticateRequest)msg).ConfigureAwait(false);
                            break;
                        case FileManagerClassID.CLSID_FileManagerAuthenticate1_1Service:
                            await this.HandleAuthentication1_1((Authenticate1_1Request)msg).ConfigureAwait(false);
                            break;
                        default:
                            // An unknown class gets no reply at all. Only the warning and the
                            // finally log record it.
                            Logger.LogWarning(nameof(FileManager), nameof(this.OnMessageReceived), $"Unknown ClassID {msg.ClassID}");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Handler exceptions end here. The handler's pending response, if it had not
                    // been sent yet, is never sent.
                    Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
                }
                finally
                {
                    // Runs for every dispatched message, including failed ones. A ClassID that is
                    // not an enum member prints as its number.
                    Logger.Log(
                        $"{nameof(FileManager)}.{nameof(this.OnMessageReceived)} ClassID:{(FileManagerClassID)msg.ClassID} Returns",
                        LogLevelDebug);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }
        }

        /// <summary>
        /// Handles the first handshake message and raises Connected right away. If the tool manager
        /// reports TSR authentication, the capabilities come from GetFeaturesSupported. Otherwise a
        /// DisconnectRequest is sent, yet a response carrying a default FeatureCapability still
        /// follows. The home-path access check and its alert run in both cases.
        /// </summary>
        private async Task HandleFeatureCapability(FeatureCapabilityRequest req)
        {
            this.NotifyEvent(FileManagerEventIds.Connected);
            var resp = new FeatureCapabilityResponse(req);
            FeatureCapability? fc = new FeatureCapability();
            // The null-forgiving access throws NullReferenceException if no tool manager is set;
            // OnMessageReceived catches it.
            if (this.toolManager!.IsTSRAuthentication)
            {
                fc = this.GetFeaturesSupported();
            }
            else
            {
                Logger.LogCritical(nameof(FileManager), nameof(this.OnMessageReceived), "Older Server. Deprecated Tool Authentication!");
                var req1 = new DisconnectRequest();
                await this.SendAsync(req1);
            }

            // The capability object travels as its XML serialization inside capabilityList, not as
            // structured fields.
            resp.capabilityList.Data = Xml.Serialize<FeatureCapability>(fc);
            await this.SendAsync(resp);
            // Runs after the response is sent, so the peer gets the capabilities before any alert.
            // The Boolean returned by SendAlertAsync is ignored.
            if (!FileHelper.CheckHomePathAccess())
            {
                await this.SendAlertAsync(134242308);
                Logger.LogVerbose(nameof(FileManager), nameof(this.OnMessageReceived), "CheckHomePathAccess: false");
            }
            else
            {
                Logger.LogVerbose(nameof(FileManager), nameof(this.OnMessageReceived), "CheckHomePathAccess: true");
            }
        }

        /// <summary>
        /// Drives are added one by one. If the helper throws partway through, the drives already
        /// added stay in the response and CommandResponse keeps whatever the response constructor
        /// set. The response is sent either way.
        /// </summary>
        private async Task HandleGetSystemDrive(GetSystemDrivesRequest msg)
        {
            var resp = new GetSystemDrivesResponse(msg);
            try
            {
                foreach (var drive in this.fmHelper.GetSystemDrive())
                {
                    resp.AddDrive(drive);
                }

                resp.CommandResponse = FileOperationStatus.Success;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// Only UnauthorizedAccessException maps to AccessDenied. Any other exception is logged and
        /// leaves the constructor's default status, and the response is still sent.
        /// </summary>
        private async Task HandleGetHomePath(GetHomePathRequest msg)
        {
            var resp = new GetHomePathResponse(msg);
            try
            {
                resp.HomePath = FileHelper.GetHomePath();
                resp.CommandResponse = FileOperationStatus.Success;
            }
            catch (UnauthorizedAccessException ex)
            {
                resp.CommandResponse = FileOperationStatus.AccessDenied;
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// The audit entry is written only after the listing succeeds. A failed listing leaves no
        /// audit trail, only an error log. Because UnauthorizedAccessException is caught before the
        /// general catch, access failures get AccessDenied while other failures keep the default
        /// status.
        /// </summary>
        private async Task HandleList(ListRequest listRequest)
        {
            var resp = new ListResponse(listRequest);
            try
            {
                resp.Files.AddRange(this.fmHelper.List(listRequest.FullPath));
                resp.CommandResponse = FileOperationStatus.Success;
                this.SaveFileManagerAuditLogs(FileManagerEvent.ListFile, $"[{listRequest.FullPath}] {InternationalizationManager.Instance.GetPropertyValue("Changed")}");
            }
            catch (UnauthorizedAccessException ex)
            {
                resp.CommandResponse = FileOperationStatus.AccessDenied;
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// Uses the same helper List call and the same status and audit logic as HandleList; only
        /// the request and response types differ.
        /// </summary>
        private async Task HandleListEx(ListExRequest listExRequest)
        {
            var resp = new ListExResponse(listExRequest);
            try
            {
                resp.Files.AddRange(this.fmHelper.List(listExRequest.FullPath));
                resp.CommandResponse = FileOperationStatus.Success;
                this.SaveFileManagerAuditLogs(FileManagerEvent.ListFile, $"[{listExRequest.FullPath}] {InternationalizationManager.Instance.GetPropertyValue("Changed")}");
            }
            catch (UnauthorizedAccessException ex)
            {
                resp.CommandResponse = FileOperationStatus.AccessDenied;
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// Audits the attempt, then checks existence, then creates, giving three outcomes. An
        /// existing path gives AlreadyExists and create is never tried. A helper failure passes its
        /// own status through with a fixed message. Success also reports the path to file-system
        /// security. Example: Name "/home/u/a" with FileType DIRECT already present gives
        /// AlreadyExists and a CreateFolderFail audit.
        /// </summary>
        private async Task HandleCreate(CreateRequest createRequest)
        {
            var resp = new CreateResponse(createRequest);
            // Any FileType other than DIRECT is treated as a regular file for the existence check,
            // the creation and the audit event choice.
            var isDirectory = createRequest.FileType == FileTypeEnum.DIRECT;
            var createAuditLogMessage = $"[{createRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue(OperationCreate)}" +
                                        $"  {InternationalizationManager.Instance.GetPropertyValue(StatusInitiated)}";
            var eventType = isDirectory ? FileManagerEvent.CreateFolder : FileManagerEvent.CreateFile;
            this.SaveFileManagerAuditLogs(eventType, createAuditLogMessage);
            // Existence is checked with the same file-or-directory flag as the create call, so a
            // file with the requested directory's name is judged by the helper's Exists for that
            // type.
            if (this.fmHelper.Exists(isDirectory, createRequest.Name))
            {
                resp.CommandResponse = FileOperationStatus.AlreadyExists;
                SaveFileManagerAuditLogs(
                    isDirectory ? FileManagerEvent.CreateFolderFail : FileManagerEvent.CreateFileFail,
                    $"[{createRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue(OperationCreate)} " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else
            {
                // The helper reports its own FileOperationStatus through the out parameter, and
                // that value goes to the peer unchanged on failure.
                if (!this.fmHelper.Create(createRequest.Name, isDirectory, out var status))
                {
                    resp.CommandResponse = status;
                    resp.Message = "Failed to create";
                    SaveFileManagerAuditLogs(
                        isDirectory ? FileManagerEvent.CreateFolderFail : FileManagerEvent.CreateFileFail,
                        $"[{createRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue(OperationCreate)} " +
                        $"{InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
                }
                else
                {
                    // Runs only after a successful create. If SysSecurity or its
                    // FileSystemSecurity is null, the notification is skipped silently.
                    this.SysSecurity?.FileSystemSecurity?.Event(createRequest.Name, isDirectory);
                    resp.CommandResponse = FileOperationStatus.Success;
                    SaveFileManagerAuditLogs(
                        isDirectory ? FileManagerEvent.CreateFolder : FileManagerEvent.CreateFile,
                        $"[{createRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue(OperationCreate)} " +
                        $"{InternationalizationManager.Instance.GetPropertyValue("Success")}");
                }
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// Has no existence pre-check, unlike create. The helper decides the outcome and its status
        /// is forwarded on failure, together with the fixed message "Failed to Delete".
        /// </summary>
        private async Task HandleDelete(DeleteRequest deleteRequest)
        {
            var resp = new DeleteResponse(deleteRequest);
            // As in HandleCreate, only DIRECT counts as a directory. The flag selects both the
            // helper mode and the folder or file audit events.
            var isDirectory = deleteRequest.FileType == FileTypeEnum.DIRECT;
            var deleteAuditInitiatedMessage = $"[{deleteRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue("Delete")}" +
                                              $" {InternationalizationManager.Instance.GetPropertyValue(StatusInitiated)}";
            var eventType = isDirectory ? FileManagerEvent.DeleteFolder : FileManagerEvent.DeleteFile;
            this.SaveFileManagerAuditLogs(eventType, deleteAuditInitiatedMessage);
            if (!this.fmHelper.Delete(deleteRequest.Name, isDirectory, out var status))
            {
                resp.CommandResponse = status;
                resp.Message = "Failed to Delete";

                SaveFileManagerAuditLogs(
                    isDirectory ? FileManagerEvent.DeleteFolderFail : FileManagerEvent.DeleteFileFail,
                    $"[{deleteRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue("Delete")} " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else
            {
                resp.CommandResponse = FileOperationStatus.Success;
                SaveFileManagerAuditLogs(
                    isDirectory ? FileManagerEvent.DeleteFolder : FileManagerEvent.DeleteFile,
                    $"[{deleteRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue("Delete")} " +
                    $"{InternationalizationManager.Instance.GetPropertyValue("Success")}");
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// Reports the helper's rename status to the peer. The initiated audit names the old path,
        /// while the fail and success audits name the new path.
        /// </summary>
        private async Task HandleRename(RenameRequest renameRequest)
        {
            var resp = new RenameResponse(renameRequest);
            // The folder-or-file decision is made in this process with File.Exists and
            // Directory.Exists, not through the helper. A missing path, or one that exists as a
            // file, counts as a file. Example: "/tmp/x" that exists only as a directory gives
            // RenameFolder events.
            var isDirectory = !File.Exists(renameRequest.Name) && Directory.Exists(renameRequest.Name);
            var eventType = isDirectory ? FileManagerEvent.RenameFolder : FileManagerEvent.RenameFile;
            this.SaveFileManagerAuditLogs(eventType, $"[{renameRequest.Name}] {InternationalizationManager.Instance.GetPropertyValue("Rename")} {InternationalizationManager.Instance.GetPropertyValue(StatusInitiated)}");
            if (!this.fmHelper.Rename(renameRequest.Name, renameRequest.NewName, out var status))
            {
                resp.CommandResponse = status;
                resp.Message = "Failed to rename";
                SaveFileManagerAuditLogs(isDirectory ? FileManagerEvent.RenameFolderFail : FileManagerEvent.RenameFileFail, $"[{renameRequest.NewName}] {InternationalizationManager.Instance.GetPropertyValue("Rename")} {InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else
            {
                resp.CommandResponse = FileOperationStatus.Success;
                SaveFileManagerAuditLogs(isDirectory ? FileManagerEvent.RenameFolder : FileManagerEvent.RenameFile, $"[{renameRequest.NewName}] {InternationalizationManager.Instance.GetPropertyValue("Rename")} {InternationalizationManager.Instance.GetPropertyValue("Success")}");
            }

            await this.SendAsync(resp);
        }

        /// <summary>
        /// Copies a file on the device itself. The source must exist as a file and the destination
        /// must not. On success the peer first receives the file size and segment size, and only
        /// then does the helper start copying.
        /// </summary>
        private async Task HandleCopyLocal(FileCopyLocalRequest fileCopyLocalRequest)
        {
            var fileCopyLocalResponse = new FileCopyLocalResponse(fileCopyLocalRequest);
            this.SaveFileManagerAuditLogs(
                FileManagerEvent.CopyFile,
                $"[{fileCopyLocalRequest.SourceFile}] {InternationalizationManager.Instance.GetPropertyValue("Copy_To")}" +
                $" [{fileCopyLocalRequest.DestinationFile}] " +
                $"{InternationalizationManager.Instance.GetPropertyValue(StatusInitiated)}");
            // The false flag asks for a regular file, so a directory path as the source is
            // answered with NotFound.
            if (!this.fmHelper.Exists(false, fileCopyLocalRequest.SourceFile))
            {
                fileCopyLocalResponse.CommandResponse = FileOperationStatus.NotFound;
                this.SaveFileManagerAuditLogs(
                    FileManagerEvent.CopyFileFail,
                    $"[{fileCopyLocalRequest.SourceFile}] {InternationalizationManager.Instance.GetPropertyValue("Copy_To")}" +
                    $" [{fileCopyLocalRequest.DestinationFile}] " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else if (this.fmHelper.Exists(false, fileCopyLocalRequest.DestinationFile))
            {
                fileCopyLocalResponse.CommandResponse = FileOperationStatus.AlreadyExists;
                this.SaveFileManagerAuditLogs(
                    FileManagerEvent.CopyFileFail,
                    $"[{fileCopyLocalRequest.SourceFile}] {InternationalizationManager.Instance.GetPropertyValue("Copy_To")}" +
                    $" [{fileCopyLocalRequest.DestinationFile}] " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else
            {
                // GetSize is outside any local try, so an exception here propagates to
                // OnMessageReceived and no response is sent.
                var fileSize = this.fmHelper.GetSize(fileCopyLocalRequest.SourceFile);
                fileCopyLocalResponse.FileSize = fileSize;
                fileCopyLocalResponse.SegmentSize = this.fmHelper.SegmentSize;
                fileCopyLocalResponse.CommandResponse = FileOperationStatus.Success;
            }

            await this.SendAsync(fileCopyLocalResponse);

            // The copy is started under the response's SessionID, while the failure path aborts
            // the request's SessionID. These are the same only if the response constructor copies
            // the ID over.
            if (fileCopyLocalResponse.CommandResponse == FileOperationStatus.Success)
            {
                this.fmHelper.StartCopyLocal(
                    fileCopyLocalResponse.SessionID,
                    fileCopyLocalRequest.SourceFile,
                    fileCopyLocalRequest.DestinationFile,
                    fileCopyLocalResponse.SegmentSize);
            }
            else
            {
                Logger.LogWarning(nameof(FileManager), nameof(this.OnMessageReceived), $"FileCopyLocal operation failed for session {fileCopyLocalRequest.SessionID}");

                // Every failed copy calls Abort with the request's SessionID, whether or not the
                // helper ever opened that session.
                this.fmHelper.Abort(fileCopyLocalRequest.SessionID);
            }
        }

        /// <summary>
        /// Reports Success unconditionally once Abort returns, even for an unknown session. An
        /// exception from Abort propagates instead, and no response is sent.
        /// </summary>
        private async Task HandleFileCopyAbort(FileCopyAbortRequest fileCopyAbortRequest)
        {
            var fileCopyAbortResponse = new FileCopyAbortResponse(fileCopyAbortRequest);
            this.fmHelper.Abort(fileCopyAbortRequest.SessionID);
            fileCopyAbortResponse.CommandResponse = FileOperationStatus.Success;
            await this.SendAsync(fileCopyAbortResponse);
        }

        /// <summary>
        /// The helper writes its result into the response itself, using the offset and MD5 hash
        /// sent by the peer. There is no local try, so a helper exception means no commit response
        /// is sent.
        /// </summary>
        private async Task HandleFileCopyCommit(FileCopyCommitRequest fileCopyCommitRequest)
        {
            var fileCopyCommitResponse = new FileCopyCommitResponse(fileCopyCommitRequest);
            this.fmHelper.Commit(
                fileCopyCommitResponse,
                fileCopyCommitRequest.SessionID,
                fileCopyCommitRequest.Offset,
                fileCopyCommitRequest.MD5Hash);
            await this.SendAsync(fileCopyCommitResponse);
        }

        /// <summary>
        /// A session returned by the helper gives Success with its Offset, so the peer can continue
        /// from that byte. A null session gives NotFound and no offset.
        /// </summary>
        private async Task HandleFileCopyResume(FileCopyResumeRequest fileCopyResumeRequest)
        {
            var fileCopyResumeResponse = new FileCopyResumeResponse(fileCopyResumeRequest);

            var session = this.fmHelper.Resume(fileCopyResumeRequest.SessionID);

            if (session != null)
            {
                fileCopyResumeResponse.Offset = session.Offset;
                fileCopyResumeResponse.CommandResponse = FileOperationStatus.Success;
            }
            else
            {
                fileCopyResumeResponse.CommandResponse = FileOperationStatus.NotFound;
            }

            await this.SendAsync(fileCopyResumeResponse);
        }

        /// <summary>
        /// Passes the segment, its offset and the compression algorithm to the helper. Success is
        /// set after ProcessSegment returns and overwrites any CommandResponse the helper put on
        /// the response. A thrown exception instead gives Failed with the exception message.
        /// </summary>
        private async Task HandleFileSegment(FileSegmentRequest fileSegmentRequest)
        {
            var fileSegmentResponse = new FileSegmentResponse(fileSegmentRequest);
            try
            {
                this.fmHelper.ProcessSegment(
                fileSegmentResponse,
                fileSegmentRequest.SessionID,
                fileSegmentRequest.Offset,
                fileSegmentRequest.Segment,
                fileSegmentRequest.CompressionAlgorithm);
                fileSegmentResponse.CommandResponse = FileOperationStatus.Success;
            }
            catch (Exception ex)
            {
                fileSegmentResponse.CommandResponse = FileOperationStatus.Failed;
                fileSegmentResponse.Message = ex.Message;
                Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
            }
            await this.SendAsync(fileSegmentResponse);
        }

        /// <summary>
        /// Sends an existing device file to the peer. Unlike CopyLocal, the helper session starts
        /// before the response is sent. Any failure gives a non-Success status and leads to Abort
        /// on the request's SessionID.
        /// </summary>
        private async Task HandleGetFile(GetFileRequest getFileRequest)
        {
            var getFileResponse = new GetFileResponse(getFileRequest);
            var getFileAuditInitiatedMessage = $"[{getFileRequest.SourceFile}] {InternationalizationManager.Instance.GetPropertyValue("Upload")}" +
                                               $" {InternationalizationManager.Instance.GetPropertyValue(StatusInitiated)}";
            this.SaveFileManagerAuditLogs(FileManagerEvent.DownloadFile, getFileAuditInitiatedMessage);
            // The false flag means only regular files qualify; a missing file gives NotFound with
            // no further helper calls.
            if (!this.fmHelper.Exists(false, getFileRequest.SourceFile))
            {
                getFileResponse.CommandResponse = FileOperationStatus.NotFound;
                this.SaveFileManagerAuditLogs(
                    FileManagerEvent.DownloadFileFail,
                    $"[{getFileRequest.SourceFile}] {InternationalizationManager.Instance.GetPropertyValue("Upload")}" +
                    $" {InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else
            {
                try
                {
                    var fileSize = this.fmHelper.GetSize(getFileRequest.SourceFile);
                    getFileResponse.FileSize = fileSize;
                    getFileResponse.SegmentSize = this.fmHelper.SegmentSize;
                    getFileResponse.CompressionAlgorithm = this.fmHelper.GetSupportedCompressionAlgorithm();
                    // Success is set before StartGetFile. If starting throws, the catch replaces
                    // it with Failed and the exception message, and the response already holds
                    // size, segment size and compression.
                    getFileResponse.CommandResponse = FileOperationStatus.Success;
                    this.fmHelper.StartGetFile(getFileRequest.SessionID, getFileRequest.SourceFile, getFileResponse.SegmentSize);
                }
                catch (Exception ex)
                {
                    getFileResponse.CommandResponse = FileOperationStatus.Failed;
                    getFileResponse.Message = ex.Message;
                    Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), ex);
                    this.SaveFileManagerAuditLogs(
                        FileManagerEvent.DownloadFileFail,
                        $"[{getFileRequest.SourceFile}] {InternationalizationManager.Instance.GetPropertyValue("Upload")}" +
                        $" {InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
                }
            }

            await this.SendAsync(getFileResponse);

            // Covers both NotFound and Failed. Abort runs after the response has gone out.
            if (getFileResponse.CommandResponse != FileOperationStatus.Success)
            {
                Logger.LogWarning(nameof(FileManager), nameof(this.OnMessageReceived), $"GetFile operation failed for session {getFileRequest.SessionID}");

                this.fmHelper.Abort(getFileRequest.SessionID);
            }
        }

        /// <summary>
        /// Receives a file from the peer. The checks run in order: an existing target gives
        /// AlreadyExists, too little space gives DeviceFull, and no access gives Failed. Only when
        /// all pass is the session started, and that happens before the response is sent. Example:
        /// a target that exists and also lacks space reports AlreadyExists, because the space check
        /// is never reached.
        /// </summary>
        private async Task HandlePutFile(PutFileRequest putFileRequest)
        {
            var putFileResponse = new PutFileResponse(putFileRequest);
            var auditInitiatedMessage = $"[{putFileRequest.RemoteFileName}] {InternationalizationManager.Instance.GetPropertyValue(OperationDownload)}" +
                                        $" {InternationalizationManager.Instance.GetPropertyValue(StatusInitiated)}";
            this.SaveFileManagerAuditLogs(FileManagerEvent.UploadFile, auditInitiatedMessage);
            if (this.fmHelper.Exists(false, putFileRequest.RemoteFileName))
            {
                putFileResponse.CommandResponse = FileOperationStatus.AlreadyExists;
                this.SaveFileManagerAuditLogs(
                    FileManagerEvent.UploadFileFail,
                    $"[{putFileRequest.RemoteFileName}] " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(OperationDownload)} {InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else if (!this.fmHelper.CheckIfSizeAvailable(putFileRequest.RemoteFileName, (ulong)putFileRequest.FileSize))
            {
                putFileResponse.CommandResponse = FileOperationStatus.DeviceFull;
                this.SaveFileManagerAuditLogs(
                    FileManagerEvent.UploadFileFail,
                    $"[{putFileRequest.RemoteFileName}] " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(OperationDownload)} {InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else if (!this.fmHelper.CheckAccess(putFileRequest.RemoteFileName))
            {
                putFileResponse.CommandResponse = FileOperationStatus.Failed;
                this.SaveFileManagerAuditLogs(
                    FileManagerEvent.UploadFileFail,
                    $"[{putFileRequest.RemoteFileName}] " +
                    $"{InternationalizationManager.Instance.GetPropertyValue(OperationDownload)} {InternationalizationManager.Instance.GetPropertyValue(StatusFailed)}");
            }
            else
            {
                // The compression algorithm and segment size go into the response, and the same
                // segment size is handed to StartPutFile, so both ends use one value.
                putFileResponse.CompressionAlgorithm = this.fmHelper.GetSupportedCompressionAlgorithm();
                putFileResponse.SegmentSize = this.fmHelper.SegmentSize;
                putFileResponse.CommandResponse = FileOperationStatus.Success;
                this.fmHelper.StartPutFile(
                    putFileRequest.SessionID,
                    putFileRequest.RemoteFileName,
                    putFileResponse.SegmentSize,
                    putFileRequest.FileSize);
            }

            await this.SendAsync(putFileResponse);

            // On failure the peer also receives a FileCopyCommitResponse for the same session with
            // the same status and message, followed by Abort.
            if (putFileResponse.CommandResponse != FileOperationStatus.Success)
            {
                Logger.LogWarning(nameof(FileManager), nameof(this.OnMessageReceived), $"PutFile operation failed for session {putFileRequest.SessionID}");

                // A FileCopyCommitRequest is built here carrying only the SessionID, so the
                // response is tied to that session without the peer having sent a commit.
                var fileCopyCommitResponse = new FileCopyCommitResponse(new FileCopyCommitRequest() { SessionID = putFileRequest.SessionID }) { CommandResponse = putFileResponse.CommandResponse, Message = putFileResponse.Message };
                await this.SendAsync(fileCopyCommitResponse);

                this.fmHelper.Abort(putFileRequest.SessionID);
            }
        }

        /// <summary>
        /// Totals the bytes of the listed items and requires twice that amount free, checked
        /// against the home path, not the destination. Example: 300 bytes of input asks
        /// CheckIfSizeAvailable for 600. Early failures return after sending DeviceFull or
        /// AlreadyExists. On success the peer gets TotalBytes before compression starts.
        /// </summary>
        private async Task HandleCompression(CompressionRequest compressionRequest)
        {
            CompressionResponse compressionResponse = new CompressionResponse(compressionRequest);
            compressionResponse.SessionID = compressionRequest.SessionID;
            var neededFileSizeForCompression = CalculateCompressionSize(compressionRequest.FilesAndFolderList);
            if (!this.fmHelper.CheckIfSizeAvailable(FileHelper.GetHomePath(), (ulong)(neededFileSizeForCompression * 2)))
            {
                compressionResponse.Status = CompressionOperationStatus.DeviceFull;
                await this.SendAsync(compressionResponse);
                return;
            }
            else if (this.fmHelper.Exists(false, compressionRequest.DestinationFileName.Replace('#', ':')))
            {
                compressionResponse.Status = CompressionOperationStatus.AlreadyExists;
                await this.SendAsync(compressionResponse);
                return;
            }
            else
            {
                compressionResponse.Status = CompressionOperationStatus.Success;
                compressionResponse.TotalBytes = neededFileSizeForCompression;
                compressionResponse.NoOfBytesProcessed = 0;
                await this.SendAsync(compressionResponse);
                // This FileManager instance is handed to the helper together with the request and
                // the precomputed total.
                this.fmHelper.StartLocalCompress(compressionRequest, neededFileSizeForCompression, this);
            }
        }

        /// <summary>
        /// Same flow as HandleCompression, including the doubled space check against the home path
        /// and the '#' to ':' existence check. The size calculation also writes one audit entry per
        /// item.
        /// </summary>
        private async Task HandleCompressionEx(CompressionExRequest compressionExRequest)
        {
            CompressionExResponse compressionExResponse = new CompressionExResponse(compressionExRequest);
            compressionExResponse.SessionID = compressionExRequest.SessionID;
            var neededFileSizeForCompressionEx = this.CalculateCompressionExSize(compressionExRequest);
            if (!this.fmHelper.CheckIfSizeAvailable(FileHelper.GetHomePath(), (ulong)(neededFileSizeForCompressionEx * 2)))
            {
                compressionExResponse.Status = CompressionOperationStatus.DeviceFull;
                await this.SendAsync(compressionExResponse);
                return;
            }
            else if (this.fmHelper.Exists(false, compressionExRequest.DestinationFileName.Replace('#', ':')))
            {
                compressionExResponse.Status = CompressionOperationStatus.AlreadyExists;
                await this.SendAsync(compressionExResponse);
                return;
            }
            else
            {
                compressionExResponse.Status = CompressionOperationStatus.Success;
                compressionExResponse.TotalBytes = neededFileSizeForCompressionEx;
                compressionExResponse.NoOfBytesProcessed = 0;
                await this.SendAsync(compressionExResponse);
                this.fmHelper.StartLocalCompressEx(compressionExRequest, neededFileSizeForCompressionEx, this);
            }
        }

        /// <summary>
        /// Sums the directory sizes from GetDirectorySize and the file sizes from GetSize. Only
        /// FileNotFoundException skips an item; any other exception, including
        /// DirectoryNotFoundException if thrown, leaves the method and the request gets no
        /// response. Example: a 1000-byte folder, a 200-byte file and a missing file give 1200. An
        /// empty list gives 0.
        /// </summary>
        private long CalculateCompressionSize(List<_File> filesAndFolderList)
        {
            long noOfBytes = 0;
            for (int i = 0; i < filesAndFolderList.Count; i++)
            {
                try
                {
                    // Only DIRECT entries are measured as directories; every other FileType goes
                    // through GetSize.
                    if (filesAndFolderList[i].FileType.Equals(FileTypeEnum.DIRECT))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(filesAndFolderList[i].Name);
                        noOfBytes += this.fmHelper.GetDirectorySize(dirInfo);
                    }
                    else
                    {
                        noOfBytes += this.fmHelper.GetSize(filesAndFolderList[i].Name);
                    }
                }
                catch (FileNotFoundException)
                {
                    // Skip to next file, In case the file has been removed after the total size has been computed.
                }
            }

            return noOfBytes;
        }

        /// <summary>
        /// Like CalculateCompressionSize, but each measured item also gets a FolderCompress or
        /// FileCompress audit entry. The localized format string receives the item's file name and
        /// the destination's file name. A skipped missing file gets no entry, because the exception
        /// comes before the audit call.
        /// </summary>
        private long CalculateCompressionExSize(CompressionExRequest compressionExRequest)
        {
            long noOfBytes = 0;
            for (int i = 0; i < compressionExRequest.FilesAndFolderList.Count; i++)
            {
                try
                {
                    if (compressionExRequest.FilesAndFolderList[i].FileType.Equals(FileTypeEnum.DIRECT))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(compressionExRequest.FilesAndFolderList[i].Name);
                        noOfBytes += this.fmHelper.GetDirectorySize(dirInfo);
                        // The audit is written after the size is added, so it records only items
                        // that were measured.
                        this.SaveFileManagerAuditLogs(
                            FileManagerEvent.FolderCompress,
                            string.Format(
                                InternationalizationManager.Instance.GetPropertyValue("FolderCompress"),
                                Path.GetFileName(compressionExRequest.FilesAndFolderList[i].Name),
                                Path.GetFileName(compressionExRequest.DestinationFileName)));
                    }
                    else
                    {
                        noOfBytes += this.fmHelper.GetSize(compressionExRequest.FilesAndFolderList[i].Name);
                        this.SaveFileManagerAuditLogs(
                            FileManagerEvent.FileCompress,
                            string.Format(
                                InternationalizationManager.Instance.GetPropertyValue("FileCompress"),
                                Path.GetFileName(compressionExRequest.FilesAndFolderList[i].Name),
                                Path.GetFileName(compressionExRequest.DestinationFileName)));
                    }
                }
                catch (FileNotFoundException)
                {
                    // Skip to next file, In case the file has been removed after the total size has been computed.
                }
            }

            return noOfBytes;
        }

        /// <summary>
        /// Aborts the helper session and reports Success unconditionally once Abort returns. An
        /// exception from Abort skips the response.
        /// </summary>
        private async Task HandleCompressionAbort(CompressionAbortRequest compressionAbortRequest)
        {
            CompressionAbortResponse compressionAbortResponse = new CompressionAbortResponse(compressionAbortRequest);
            this.fmHelper.Abort(compressionAbortRequest.SessionID);
            compressionAbortResponse.SessionID = compressionAbortRequest.SessionID;
            compressionAbortResponse.Status = CompressionAbortStatus.Success;
            await this.SendAsync(compressionAbortResponse);
        }

        /// <summary>
        /// The helper's resume is awaited, and only whether its result is null matters. Non-null
        /// gives Success and null gives Failed; no offset or progress goes to the peer.
        /// </summary>
        private async Task HandleCompressionResume(CompressionResumeRequest compressionResumeRequest)
        {
            CompressionResumeResponse compressionResumeResponse = new CompressionResumeResponse(compressionResumeRequest);
            var compressionResumeResult = await this.fmHelper.CompressionResume(compressionResumeRequest.SessionID, this).ConfigureAwait(false);
            compressionResumeResponse.ResumeStatus = compressionResumeResult != null ? CompressionResumeStatus.Success : CompressionResumeStatus.Failed;
            await this.SendAsync(compressionResumeResponse);
        }

        /// <summary>
        /// Sends the received DisconnectRequest object back to the peer unchanged. No local state
        /// is altered and no Disconnect event is raised here.
        /// </summary>
        private async Task HandleDisconnectRequest(DisconnectRequest res)
        {
            await this.SendAsync(res);
        }

        /// <summary>
        /// Every AuthenticateRequest is answered with ResponseCode 1 and an error log entry.
        /// Nothing is checked.
        /// </summary>
        private async Task HandleAuthentication(AuthenticateRequest req)
        {
            Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), "Deprecated AUTHENTICATION Message Not Supported!");
            var resp = new AuthenticateResponse(req);
            resp.ResponseCode.Data = (byte)1;
            await this.SendAsync(resp);
        }

        /// <summary>
        /// Same handling as HandleAuthentication, for the 1_1 request type: ResponseCode 1 and an
        /// error log entry.
        /// </summary>
        private async Task HandleAuthentication1_1(Authenticate1_1Request req)
        {
            Logger.LogError(nameof(FileManager), nameof(this.OnMessageReceived), "Deprecated AUTHENTICATION1_1 Message Not Supported!");
            var resp = new Authenticate1_1Response(req);
            resp.ResponseCode.Data = (byte)1;
            await this.SendAsync(resp);
        }

        /// <summary>
        /// Save FileManager Audit Logs.
        /// </summary>
        /// <param name="fileManagerEvent">Event Details.</param>
        /// <param name="eventDescription">event Message.</param>
        public void SaveFileManagerAuditLogs(FileManagerEvent fileManagerEvent, string eventDescription)
        {
            // Every handler's initiated, fail and success entries pass through here. The string
            // built by LogEvent is written to the verbose log under this method's name.
            var auditMessage = fileManagerEvent.LogEvent(eventDescription);
            Logger.LogVerbose(nameof(FileManager), nameof(SaveFileManagerAuditLogs), auditMessage);
        }

        /// <summary>
        /// Always returns the same fixed list: version 1.9, protocol 1.0, no authentication
        /// required, auth mode 3, and ZIP as the only compression.
        /// </summary>
        public FeatureCapability GetFeaturesSupported()
        {
            // Each call builds a new instance, so a caller may change the result without affecting
            // later calls.
            FeatureCapability fc = new FeatureCapability();

            //// Update featureCapability data
            fc.Version = "1.9";
            fc.ProtocolVersion = "1.0";

            fc.isAuthRequired = false;
            fc.AuthMode = 3;

            //// Compression
            fc.compression.items.Add(FeatureCapability.Compression.CompressionEnum.ZIP);
            Xml.Serialize(typeof(FeatureCapability), fc);
            return fc;
        }
    }
}
