/*
 * Tracks the session's display devices and a screen streamer for each one, both held in concurrent
 * dictionaries keyed by device id. Display attach, removal and reset events keep the two
 * dictionaries in step, and a reset rebuilds that display's streamer under a semaphore. Pause,
 * resume, feature elevation answers, clipboard data, alerts and image frames all go out as bearer
 * messages through SendAsync. Local streamer state changes only after the matching message has
 * been awaited. The codec parameters for encoding are collected from the display capture and
 * imaging components and keyed by ActiveImageEncoding.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Serialization;
using VeltaLio.Configuration;
using VeltaLio.Configuration.SessionInfo;
using VeltaLio.Device.Sys;
using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteControl;
using VeltaLio.Tools.RemoteControl.Alerts;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using CodecParameters = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecParameters;
using CodecInfo = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecInfo;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Codecs;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension;
using VeltaLio.Utils;

namespace VeltaLio.Device.Tools
{
    public partial class RemoteControl : IRemoteControlClientTool, IDisposable
    {
        #region RemoteControlMethods
        /// <summary>
        /// Copies the capture component's device extensions into the capability list. A null result
        /// from the capture component adds nothing.
        /// </summary>
        private void AddDeviceExtensions(FeatureCapability fc2)
        {
            // ToList takes a snapshot, so the loop walks a fixed sequence even if the source is
            // lazy.
            var supportedDeviceExtensions = displayCapture.GetSupportedDeviceExtensions()?.ToList();
            if (supportedDeviceExtensions != null)
            {
                foreach (var supportedDeviceExtension in supportedDeviceExtensions)
                {
                    fc2.rc.deviceExtension.items.Add(supportedDeviceExtension);
                }
            }
        }

        private void SetClipboardSupport(FeatureCapability fc2)
        {
            // Clipboard is advertised only when the input injector reports support and the
            // security descriptor allows the Clipboard action. A null Clipboard object counts as
            // unsupported.
            fc2.rc.clipboard.supported = (inputInjector.Clipboard?.Supported ?? false) && SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor<RemoteControlActions>((VeltaLio.Auth.SecurityDescriptor.RemoteControlActions.Clipboard));
            if (fc2.rc.clipboard.supported)
            {
                // Formats are listed only when support was granted above, so an unsupported
                // clipboard leaves the items list untouched.
                var clipboardFormats = inputInjector.Clipboard?.GetSupportedClipboardFormat();
                if (clipboardFormats != null)
                {
                    foreach (var clipboardFormat in clipboardFormats)
                    {
                        fc2.rc.clipboard.items.Add(clipboardFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Removes both the streamer and the display for the given id. Each removal is independent,
        /// so a display that never had a streamer is still removed and disposed.
        /// </summary>
        private void HandleDisplayRemoved(int deviceId)
        {
            //Cleanup streamer state before removing display metadata.
            if (streamers.TryRemove(deviceId, out var streamer))
            {
                // The streamer is disposed without StopAsync, unlike the reset path in
                // ReplaceStreamerAsync.
                streamer.Dispose();
                if (activeScreenStreamer == streamer)
                    activeScreenStreamer = null; // Prevent stale routing to the removed streamer instance.

                Logger.Log($"OnDisplayChanged.. ScreenStreamer getting disposed. Removed e.Device.Id= {deviceId}", null);
            }
            else
            {
                Logger.Log($"OnDisplayChanged.. ScreenStreamer not available. Removed e.Device.Id= {deviceId}", null);
            }


            // The display is removed after its streamer, so the streamer never holds a display
            // that has already left the dictionary.
            if (displays.TryRemove(deviceId, out var display))
            {
                display.Dispose();

                Logger.Log($"OnDisplayChanged.. IDisplayDevice getting disposed. Removed e.Device.Id= {deviceId}", null);
            }
            else
            {
                Logger.Log($"OnDisplayChanged error on TryRemoved e.Device.Id={deviceId}", null);
            }
        }

        /// <summary>
        /// Adds a new display and keeps at most one primary and one active display by clearing
        /// those flags on the displays already held before the new one is stored.
        /// </summary>
        private void HandleDisplayAttached(IDisplayDevice device)
        {
            //Set Primary Device

            if (device.IsPrimary)
            {

                // Runs only when the incoming display is primary. Otherwise the existing primary
                // keeps its flag.
                foreach (IDisplayDevice d in displays.Values)
                {
                    d.IsPrimary = false;
                }
            }

            //Set Active Device

            if (device.IsActive())
            {
                // Any existing active display is made inactive so GetActiveDisplay finds the new
                // one.
                foreach (IDisplayDevice d in displays.Values)
                {
                    d.SetAsInactive();
                }
            }


            // TryAdd fails when the id is already present. The old entry is kept and the event is
            // only logged, so a device must go through HandleDisplayRemoved before it can be
            // attached again.
            if (!displays.TryAdd(device.Id, device))
            {
                Logger.LogError(nameof(RemoteControl), nameof(OnDisplayChanged), $"Device {device.Id} already exists! It MUST be removed before adding it again!");
                return;
            }

            Logger.Log($"OnDisplayChanged TryAdd. Added e.Device.Id= {device.Id}", null);
        }

        /// <summary>
        /// Replaces the stored display object for an id and rebuilds its streamer so the new bounds
        /// and parameters take effect.
        /// </summary>
        private async Task HandleDisplayResetAsync(IDisplayDevice device)
        {
            // The value read here is the comparison value for TryUpdate. If the id is absent,
            // oldDisplay is null and TryUpdate fails because the key does not exist. If another
            // thread replaced the entry in between, the comparison fails too.
            displays.TryGetValue(device.Id, out IDisplayDevice oldDisplay);
            //update device in dictionary
            if (!displays.TryUpdate(device.Id, device, oldDisplay))
            {
                Logger.LogError(nameof(RemoteControl), nameof(OnDisplayChanged), $"Device {device.Id} update failed");
                return;
            }

            // The semaphore serializes resets, so two events for displays cannot stop and recreate
            // streamers at the same time.
            await displayChangeResetSemaphore.WaitAsync().SuppressContextFlow();


            try
            {
                // Runs before the streamer is recreated so the preserved resolution reflects the
                // new mode. Any exception in this step or the replacement is logged and not
                // rethrown.
                UpdatePreservedDisplaySettingsIfDeviceInitiated();
                //recreate streamer to update parameters
                await ReplaceStreamerAsync(device);

                Logger.Log($"OnDisplayChanged TryUpdate. Updated e.Device.Id={device.Id} AdapterId: {device.AdapterId} OutputId: {device.OutputId}", null);

            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(OnDisplayChanged), $"Error during display reset for device {device.Id}: {ex}");

            }
            finally
            {
                //Always release the semaphore so future resets are not blocked.
                displayChangeResetSemaphore.Release();
            }
        }

        /// <summary>
        /// Updates preserved display settings after a device-initiated resolution change.
        /// Skips console-initiated changes. Called before screen streamer recreation.
        /// </summary>
        private void UpdatePreservedDisplaySettingsIfDeviceInitiated()
        {
            // The flag is consumed once: a console-requested change clears it and skips the save,
            // and the next reset after that is treated as coming from the device.
            if (consoleInitiatedResolutionChange)
            {
                consoleInitiatedResolutionChange = false;
                return;
            }

            try
            {
                // If either the stored settings or the capture settings object is missing, nothing
                // is saved.
                var displaySettings = SessionInfoDataContainer.Local.GetDisplaySettings<DisplaySettings>();
                if (displaySettings == null || displayCapture?.DisplaySettings == null)
                {
                    return;
                }

                // A zero or negative width or height is rejected so an invalid mode, such as 0x0
                // during a transition, never overwrites the preserved value.
                var displayResolution = displayCapture.DisplaySettings.GetCurrentDisplayResolution(null);
                if (displayResolution.Width <= 0 || displayResolution.Height <= 0)
                {
                    return;
                }

                // The resolution is stored as a JSON string inside the session display settings
                // and written back to the local container.
                displaySettings.DisplayResolution = Json.Serialize(displayResolution);
                SessionInfoDataContainer.Local.SetDisplaySettings(displaySettings);
                Logger.LogInformation(nameof(RemoteControl), nameof(OnDisplayChanged),
                    $"Device-initiated resolution change detected. Updated preserved resolution to {displayResolution.Width}x{displayResolution.Height}.");
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(OnDisplayChanged),
                    $"Failed to update preserved display settings: {ex}");
            }
        }

        /// <summary>
        /// Does nothing when no streamer exists for the display. A display that was never streamed
        /// is therefore not given a new streamer by a reset.
        /// </summary>
        private async Task ReplaceStreamerAsync(IDisplayDevice device)
        {
            //If exists..
            if (!streamers.TryRemove(device.Id, out ScreenStreamer streamer))
            {
                return;
            }

            // The old streamer is stopped and disposed before a new one is created for the same
            // id, because the TryRemove above leaves the key free for GetScreenStreamer to add a
            // fresh instance.
            await streamer.StopAsync().SuppressContextFlow();
            streamer.Dispose();
            activeScreenStreamer = null; // Prevent stale routing to the removed streamer instance.

            //recreate
            ScreenStreamer s = GetScreenStreamer(device.Id, true);

            //Set the preferred image quality 

            var quality = SettingsDataContainer.Local.GetDefaultValueIfNotExists(ImageQualityLevelKey, (byte)0);
            // Quality comes from local settings and defaults to 0 when the key is absent. Codec
            // parameters are updated with the new display bounds before the quality is applied and
            // streaming starts.
            UpdateCodecParametersBasedOnImageLevel(quality, device.Bounds.Width, device.Bounds.Height);
            s.SetImageQuality(quality);

            await s.StartAsync().SuppressContextFlow();
        }


        /// <summary>
        /// Looks up the streamer for a display and, when create is true, first adds one if the
        /// display is known. Without create, or for an unknown display id, a missing streamer gives
        /// null.
        /// </summary>
        private ScreenStreamer GetScreenStreamer(int displayId, bool create = false)
        {
            // The updateValueFactory returns the existing value, so if another thread adds a
            // streamer between the ContainsKey check and this call, that streamer is kept and no
            // second one replaces it.
            if (!streamers.ContainsKey(displayId) && create && displays.TryGetValue(displayId, out var display))
            {
                streamers.AddOrUpdate(
                    key: displayId,
                    addValueFactory: i => new ScreenStreamer(this, displayCapture, display, imaging),
                    updateValueFactory: (i, s) => s
                );
            }


            // Read back from the dictionary so the caller gets whichever instance actually won the
            // add.
            if (!streamers.TryGetValue(displayId, out var existing))
            {
                return null;
            }

            return existing;
        }


        /// <summary>
        /// Bounds follow GetDisplays, so their order matches DisplaySettingsIndex.
        /// </summary>
        private Rectangle[] GetAllDisplaysBounds()
        {
            return GetDisplays().Select(d => d.Bounds).ToArray();
        }

        
        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public IDisplayDeviceInfo GetDisplay(int displayId)
        {
            if (!displays.TryGetValue(displayId, out var display))
            {
                return null;
            }

            return display;
        }
 
        //maintain order of displays within the session
        public IEnumerable<IDisplayDeviceInfo> GetDisplays() => displays.Values.OrderBy(displays => displays.DisplaySettingsIndex);


        /// <summary>
        /// Returns the id held in currentDisplayID. The security notification methods also target
        /// this display.
        /// </summary>
        public int GetCurrentDisplayId()
        {
            return currentDisplayID;
        }


        /// <summary>
        /// Does not create a streamer, so a display without one reports Idle.
        /// </summary>
        public StreamingState GetStreamingState(int displayId = 0) => GetScreenStreamer(displayId)?.State ?? StreamingState.Idle;

        /// <summary>
        /// Sends the pause or resume post first and only then changes the local streamer. Any other
        /// state, a missing streamer or an exception gives false.
        /// </summary>
        public async Task<bool> TogglePlayPause(int displayId = 0)
        {
            try
            {                var streamer = GetScreenStreamer(displayId);
                if (streamer?.State == StreamingState.Streaming)
                {
                    var request = new PauseStreamingPost();
                    await SendAsync(request).SuppressContextFlow();

                    // Pause and Resume on the streamer return its own result, so a true here means
                    // the post was sent and the streamer accepted the change.
                    return streamer?.Pause() ?? false;
                }
                else if (streamer?.State == StreamingState.Paused)
                {
                    var request = new ResumeStreamingPost();
                    await SendAsync(request).SuppressContextFlow();

                    return streamer?.Resume() ?? false;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(TogglePlayPause), ex);
                return false;
            }
        }

        /// <summary>
        /// Marks the session as paused in client policy before telling the console, so
        /// SendCurrentPauseOrResumeState can replay the pause later.
        /// </summary>
        public async Task<bool> Pause(int displayId = 0)
        {
            Logger.Log("Pause IsStreamingStatePaused set as True", null);
            ClientPolicyInformation.IsStreamingStatePaused = true;

            Logger.Log("Pause displayId = " + displayId, null);
            var request = new PauseStreamingRequest();
            request.DisplayId = displayId;

            await SendAsync(request).SuppressContextFlow();

            Logger.Log("Pause sent to console...", null);

            NotifyEvent(RemoteControlEventIds.Pause);

            var state = GetScreenStreamer(displayId);
            // The local streamer is paused only if it is streaming. The request is sent and the
            // event raised either way.
            return state?.State == StreamingState.Streaming ? state?.Pause() ?? false : false;
        }
        /// <summary>
        /// Clears the paused policy state and arms bResumeTriggered so a later
        /// SendCurrentPauseOrResumeState resends the resume once.
        /// </summary>
        public async Task<bool> Resume(int displayId = 0)
        {            Logger.Log("Resume IsStreamingStatePaused set as False", null);
            ResetClientPolicyStreamingState();

            bResumeTriggered = true;
            Logger.Log("Resume displayId = " + displayId, null);
            var request = new ResumeStreamingRequest();
            request.DisplayId = displayId;

            await SendAsync(request).SuppressContextFlow();

            Logger.Log("Resume sent to console...", null);

            var streamer = GetScreenStreamer(displayId);
            NotifyEvent(RemoteControlEventIds.Resume);
            // The event is raised before the local resume, and the resume happens only from
            // Paused.
            return streamer?.State == StreamingState.Paused ? streamer?.Resume() ?? false : false;
        }

        /// <summary>
        /// Resume clears all three policy values, so a preview flag or security policy type set
        /// during the pause does not carry past it.
        /// </summary>
        private void ResetClientPolicyStreamingState()
        {
            ClientPolicyInformation.IsStreamingStatePaused = false;
            ClientPolicyInformation.IsScreenPreviewEnabled = false;
            ClientPolicyInformation.ClientSecurityPolicyType = 0;
        }

        /// <summary>
        /// Replays the last pause or resume to the console. A pause is replayed only if the session
        /// is still marked paused and linkDownSessionHandle matches the current session handle.
        /// </summary>
        private async Task SendCurrentPauseOrResumeState(int displayId = 0)
        {
            Logger.Log($"SendCurrentPauseState ClientPolicyInformation.IsStreamingStatePaused = {ClientPolicyInformation.IsStreamingStatePaused}   bResumeTriggered = {bResumeTriggered}   linkDownSessionHandle = {linkDownSessionHandle}   ClientPolicyInformation.SessionHandle = {ClientPolicyInformation.SessionHandle}", null);            
            // A pause from another session handle is not replayed. In that case the method falls
            // through to the resume branch.
            if (ClientPolicyInformation.IsStreamingStatePaused && linkDownSessionHandle == ClientPolicyInformation.SessionHandle)
            {
                var request = new PauseStreamingRequest();
                request.DisplayId = displayId;
                await SendAsync(request).SuppressContextFlow();
                Logger.Log("SendCurrentPauseState sent to console...", null);
            }
            else if (bResumeTriggered)
            {
                // Cleared before sending so one Resume call leads to at most one replayed resume.
                bResumeTriggered = false;
                var request = new ResumeStreamingRequest();
                request.DisplayId = displayId;
                await SendAsync(request).SuppressContextFlow();
                Logger.Log("SendCurrentResumeState sent to console...", null);
            }
        }

        /// <summary>
        /// Applies the user's answer to an elevation request held in featureRequest, updates the
        /// matching permission, and replies to the console where the request type expects a reply.
        /// </summary>
        public async Task ElevateFeatureResponse(int featureId, bool response)
        {


            // The response is built from the stored featureRequest. Status is Accepted when
            // response is true and Rejected when it is false.
            RequestFeatureResponse requestFeatureResponse = new RequestFeatureResponse(featureRequest);
            requestFeatureResponse.Status = response ? ResponseCode.Accepted : ResponseCode.Rejected;

            // featureId is cast without range checks. A value outside the handled cases changes no
            // state and sends no reply, but the event and notification clearing below still run.
            ElevateRequestType feature = (ElevateRequestType)featureId;
            switch (feature)
            {
                case ElevateRequestType.RequestControl:
                    RemoteControlState = response ? RemoteControlState.Control : RemoteControlState.Watch;
                    break;
                case ElevateRequestType.RecordRequest:
                    IsRecordAllowed = response;
                    break;
                case ElevateRequestType.SnapshotRequest:
                    IsSnapshotAllowed = response;
                    break;
                case ElevateRequestType.ClipboardRequest:
                    IsClipboardAllowed = response;
                    // ClipboardAllowed is raised only when the device also supports clipboard.
                    // Otherwise the permission is recorded silently.
                    if (IsClipboardSupported && IsClipboardAllowed)
                        NotifyEvent(RemoteControlEventIds.ClipboardAllowed);
                    break;
            }

            // Only these four request types clear the pending elevation type and send the
            // RequestFeatureResponse.
            if (feature == ElevateRequestType.RequestControl || feature == ElevateRequestType.RecordRequest || feature == ElevateRequestType.SnapshotRequest || feature == ElevateRequestType.ClipboardRequest)
            {
                RemoteControlElevateType = ElevateRequestType.None;

                await SendAsync(requestFeatureResponse).SuppressContextFlow();
            }

            // For a revoke the mapping is inverted: accepting drops the session to Watch and sends
            // a RevokeFeaturePost, while rejecting keeps Control and sends nothing.
            if (feature == ElevateRequestType.RevokeControl)
            {
                RemoteControlState = response ? RemoteControlState.Watch : RemoteControlState.Control;
                if (response)
                {

                    RevokeFeaturePost revokeFeaturePost = new RevokeFeaturePost();
                    revokeFeaturePost.FeatureId = 8L;
                    await SendAsync(revokeFeaturePost).SuppressContextFlow();
                }
            }


            // Raised for every featureId, after any reply has been awaited.
            NotifyEvent(RemoteControlEventIds.FeatureRequested);

            //Clear security notification
            await ClearSecurtiyNotificationAsync().SuppressContextFlow();
        }


        #endregion RemoteControlMethods

        #region PrivateMethods


        //Notify Streaming related data to Event Window.
        internal void NotifyStreamingStateChanged(StreamingState state, int displayId)
        {
            // Handler lookup, invocation and the follow-up event share one try block, so a
            // throwing subscriber is logged and the StreamingState event is skipped.
            try
            {
                (handlers[RemoteControl.STREAMING_STATE_CHANGED_EVENT] as EventHandler<StreamingEventArgs>)?.Invoke(this, new StreamingEventArgs(displayId, state));
                NotifyEvent(RemoteControlEventIds.StreamingState);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(NotifyStreamingStateChanged), ex);
            }
        }



        /// <summary>
        /// Returns whether input can be injected on displayId, and outputs the streamer that owns
        /// it. activeScreenStreamer is used as a cache and is only kept when its DisplayId matches.
        /// </summary>
        private bool CanInject(int displayId, out ScreenStreamer streamer)
        {
            // When the cached streamer belongs to another display, for example display 1 is cached
            // and input targets display 2, this check fails and the lookup below finds display 2's
            // streamer.
            streamer = activeScreenStreamer ?? GetScreenStreamer(displayId);
            if (streamer != null && streamer.DisplayId == displayId)
            {
                // Keep active pointer in sync only after verifying current distribution.
                activeScreenStreamer = streamer;
                return streamer.IsStreaming();
            }

            // The second lookup handles a cached streamer for the wrong display. A missing
            // streamer gives false and leaves the cache unchanged.
            streamer = GetScreenStreamer(displayId);
            if (streamer != null && streamer.DisplayId == displayId)
            {
                activeScreenStreamer = streamer;
                return streamer.IsStreaming();
            }

            return false;
        }

        /// <summary>
        /// Set only through SetCodec. It picks which codec parameters TryGetBitmapEncoderOptions
        /// reads.
        /// </summary>
        internal ImageEncoding ActiveImageEncoding { get; private set; }

        /// <summary>
        /// Fills encoderOptions from the parameters of the active encoding. It gives false if no
        /// parameter set is found or CodecParametersUtils cannot parse the dictionary.
        /// </summary>
        internal virtual bool TryGetBitmapEncoderOptions(ref BitmapEncoderOptions encoderOptions)
        {
            var jpegCodecParameters = GetEncodingSpecificParameters(ActiveImageEncoding);
            if (jpegCodecParameters == null)
            {
                Logger.LogError(nameof(ScreenStreamer), nameof(TryGetBitmapEncoderOptions), "CodecParameters is null!");
                return false;
            }
            if (!CodecParametersUtils.TryGetBitmapEncoderOptionsFromDictionary(jpegCodecParameters, ref encoderOptions))
            {
                Logger.LogError(nameof(ScreenStreamer), nameof(TryGetBitmapEncoderOptions), "Failed to get bitmap encoder options from dictionary");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Names are compared after ToUpper, so an entry named "png" matches ImageEncoding.Png.
        /// With no match an empty dictionary is returned, not null.
        /// </summary>
        internal virtual IDictionary<string, string> GetEncodingSpecificParameters(ImageEncoding imageEncoding)
        {
            var allSupportedCodecsParameters = GetAllSupportedEncodingsParameters();
            // FirstOrDefault picks the earliest entry, and the display capture entries are listed
            // before the imaging ones, so they win when both report the same codec.
            var encodingParameters =  allSupportedCodecsParameters.FirstOrDefault(c => c.RefCodecName.ToUpper() == imageEncoding.ToString().ToUpper());
            if (encodingParameters == null)
            {
                return new Dictionary<string, string>();
            }            
            else
            {
                return encodingParameters.ParametersDict;
            }
        }

        /// <summary>
        /// Collects codec parameters from the display capture component, then the imaging
        /// component, for the active display. A component that does not return Success adds
        /// nothing, and no active display gives an empty list.
        /// </summary>
        internal virtual List<CodecParameters> GetAllSupportedEncodingsParameters()
        {
            var allSupportedCodecsParameters = new List<CodecParameters>();
            var display = GetActiveDisplay();
            if (display == null)
            {
                Logger.LogCritical(nameof(RemoteControl), nameof(GetAllSupportedEncodingsParameters), "No active display");
                return allSupportedCodecsParameters;
            }

            foreach (var codecSupport in new ICodecSupport[] { displayCapture, imaging })
            {
                Result result = codecSupport.GetSupportedEncodingsParameters(display, out List<CodecParameters> codecSupportedParameters);
                // This overload logs critically only when its first argument is true, so only
                // failures are recorded.
                Logger.LogCritical(result != Result.Success, nameof(RemoteControl), nameof(GetEncodingSpecificParameters), $"{codecSupport.GetType()}::{nameof(ICodecSupport.GetSupportedEncodingsParameters)} > {codecSupportedParameters}");
                if (result == Result.Success)
                {
                    allSupportedCodecsParameters.AddRange(codecSupportedParameters);
                }
            }

            return allSupportedCodecsParameters;
        }

        /// <summary>
        /// Maps a codec element to ActiveImageEncoding. It gives false and keeps the old encoding
        /// when the codec is not in GetSupportedCodecs or has no case below.
        /// </summary>
        private bool SetCodec(CodecElementsEnum codec)
        {
            Logger.LogInformation(nameof(RemoteControl), nameof(SetCodec), $"Selected encoding: {codec}");
            if (GetSupportedCodecs().Contains(codec))
            {
                switch (codec)
                {
                    case CodecElementsEnum.JPEG:
                        ActiveImageEncoding = ImageEncoding.Jpeg;
                        return true;
                    case CodecElementsEnum.GIF:
                        ActiveImageEncoding = ImageEncoding.Gif;
                        return true;
                    case CodecElementsEnum.PNG:
                        ActiveImageEncoding = ImageEncoding.Png;
                        return true;
                    case CodecElementsEnum.VP8:
                        ActiveImageEncoding = ImageEncoding.Vp8;
                        return true;
                    case CodecElementsEnum.H264:
                        ActiveImageEncoding = ImageEncoding.H264;
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the display for codec work: the first active display, else the first primary, else
        /// any display, else null when the dictionary is empty.
        /// </summary>
        private IDisplayDevice GetActiveDisplay()
        {
            // For a KeyValuePair, FirstOrDefault with no match yields a default pair whose Value
            // is null, so the null check below covers "no active display".
            IDisplayDevice activeDisplay = displays.FirstOrDefault(d => d.Value.IsActive()).Value;
            if (activeDisplay != null)
            {
                return activeDisplay;
            }

            IDisplayDevice primaryDisplay = displays.FirstOrDefault(d => d.Value.IsPrimary).Value;
            if (primaryDisplay == null)
            {
                // ConcurrentDictionary has no fixed order, so this fallback can pick any display.
                primaryDisplay = displays.FirstOrDefault().Value;
            }

            return primaryDisplay;
        }

        /// <summary>
        /// Passes the console's codec settings to both encoding components for the active display
        /// and records the console's control type.
        /// </summary>
        private void SetCodecInfo(CodecInfo codecInfo)
        {
            IDisplayDevice display = GetActiveDisplay();
            if (display == null)
            {
                Logger.LogCritical(nameof(RemoteControl), nameof(SetCodecInfo), "No active display");
                return;
            }

            // Empty or missing codec info leaves SelectedCodecControlType and the component
            // defaults unchanged.
            if (codecInfo == null || codecInfo.Items == null || !codecInfo.Items.Any())
            {
                Logger.LogInformation(nameof(RemoteControl), nameof(SetCodecInfo), "No codec info passed from console.");
                return;
            }
            SelectedCodecControlType = codecInfo.SelectedCodecControlType;
            Logger.LogInformation(nameof(RemoteControl), nameof(SetCodecInfo), $"SelectedCodecControlType: {SelectedCodecControlType}");
            // Stops at the first failure, so if display capture rejects the override, imaging is
            // not asked.
            foreach (var codecSupport in new ICodecSupport[] { displayCapture, imaging })
            {
                if (codecSupport.OverrideDefaultEncodingsParameters(display, codecInfo.Items) != Result.Success)
                {
                    Logger.LogCritical(nameof(RemoteControl), nameof(SetCodecInfo), "Failed to override default encodings  parameters.");
                    return;
                }
            }
        }

        

        /// <summary>
        /// Yields only PNG. SetCodec checks every requested codec against this sequence.
        /// </summary>
        private IEnumerable<CodecElementsEnum> GetSupportedCodecs()
        {
            yield return CodecElementsEnum.PNG;
        }

        /// <summary>
        /// Starts as Normal and is replaced only when SetCodecInfo receives non-empty codec info.
        /// </summary>
        public CodecInfo.CodecControlType SelectedCodecControlType { get; set; } = CodecInfo.CodecControlType.Normal;
        

        #endregion PrivateMethods

        #region IScreenStreamerConnection
        /// <summary>
        /// This method is called by ScreenStreamer to send the image frame
        /// </summary>
        /// <param name="imageFrame"></param>
        /// <param name="bitmapEncoderOptions"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task SendImageFrameAsync(ImageFramePost imageFrame, BitmapEncoderOptions bitmapEncoderOptions, CancellationToken cancellationToken)
        {
            // Send on the bearer
            if (!await SendAsync(imageFrame).SuppressContextFlow())
            {
                // A failed send is logged with the frame id and not thrown, so the streamer goes
                // on to its next frame.
                Logger.LogError(nameof(RemoteControl), nameof(SendImageFrameAsync), $"SendAsync failed for {imageFrame.FrameId}");
            }
        }

        #endregion

        /// <summary>
        /// True if at least one streamer reports streaming. An empty dictionary gives false.
        /// </summary>
        private bool IsAnyStreaming()
        {
            return streamers.Values.Any(s => s.IsStreaming());
        }

        /// <summary>
        /// Shows a security notification on the streamer for currentDisplayID, if one exists, and
        /// always records the policy type, even when no streamer is found.
        /// </summary>
        public async Task SendSecurtiyNotificationAsync(ClientSecurityPolicyType type = ClientSecurityPolicyType.View, string featureType = "None")
        {
            Logger.LogInformation(nameof(RemoteControl), nameof(SendSecurtiyNotificationAsync), $"currentDisplayID : {currentDisplayID}, type : {type}, FeatureType : {featureType}");

            ScreenStreamer streamer = GetScreenStreamer(currentDisplayID);
            if (streamer != null)
            {
                await streamer.SecurtiyNotification(type, featureType).SuppressContextFlow();
            }

            ClientPolicyInformation.ClientSecurityPolicyType = (int)type;
        }

        /// <summary>
        /// The notification is cleared on currentDisplayID. displayId appears only in the log line.
        /// </summary>
        public async Task ClearSecurtiyNotificationAsync(int displayId = 0)
        {
            Logger.LogInformation(nameof(RemoteControl), nameof(ClearSecurtiyNotificationAsync), $"displayId:  {displayId}, currentDisplayID: {currentDisplayID}");

            ScreenStreamer streamer = GetScreenStreamer(currentDisplayID);
            if (streamer != null)
            {
                await streamer.ClearSecurityNotification().SuppressContextFlow();
            }
        }

        /// <summary>
        /// Sends clipboard content only while the clipboard is supported, allowed and the session
        /// is in Control. In any other state nothing is sent.
        /// </summary>
        public async Task SendClipboardData(ClipboardFormat dataformat, string plainText, string htmlText)
        {
            if (IsClipboardSupported && IsClipboardAllowed && RemoteControlState == RemoteControlState.Control)
            {
                CompressionAlgorithm compressionAlgorithm = CompressionAlgorithm.NoCompression;
                var encoding = clipboardEncoding;

                // Compression is chosen from the size of plainText alone, as measured by
                // FileHelper.GetObjectSize. Above 1024 both the plain and the HTML parts are
                // GZip-compressed.
                if (FileHelper.GetObjectSize(plainText) > (1024 ))
                {
                    compressionAlgorithm = CompressionAlgorithm.GZip;
                  
                }

                var clipboardMessage = new ClipboardMessagePost() { CompressionAlgorithm = compressionAlgorithm, DataFormat = dataformat, Encoding = encoding};

                if (dataformat == ClipboardFormat.UnicodeText)
                {
                    if(compressionAlgorithm == CompressionAlgorithm.NoCompression)
                    {
                        clipboardMessage.PlainText = plainText;
                    }
                    else if(compressionAlgorithm == CompressionAlgorithm.GZip)
                    {
                        // Compressed text is first encoded with clipboardEncoding. The same value
                        // travels in Encoding so the receiver can decode it after decompressing.
                        var bytes = GetEncoding(clipboardEncoding).GetBytes(plainText);
                        clipboardMessage.SetPlainTextBinary(FileHelper.GZipCompress(bytes));
                    }
                }
                else if (dataformat == ClipboardFormat.Html)
                {
                    if (compressionAlgorithm == CompressionAlgorithm.NoCompression)
                    {
                        clipboardMessage.PlainText = plainText;
                        clipboardMessage.HtmlText = htmlText;
                    }
                    else if (compressionAlgorithm == CompressionAlgorithm.GZip)
                    {
                        // HTML format carries both a plain and an HTML version. Each is compressed
                        // separately into its own binary field.
                        var bytes = GetEncoding(clipboardEncoding).GetBytes(plainText);
                        clipboardMessage.SetPlainTextBinary(FileHelper.GZipCompress(bytes));

                        bytes = GetEncoding(clipboardEncoding).GetBytes(htmlText);
                        clipboardMessage.SetHtmlTextBinary(FileHelper.GZipCompress(bytes));

                    }
                }


                // Formats other than UnicodeText and Html are sent with only the compression,
                // format and encoding fields set.
                await SendAsync(clipboardMessage).SuppressContextFlow();

            }
        }

        /// <summary>
        /// Sends an alert with metadata type None unless alertData is present. In that case the
        /// metadata is the alert data's JSON as UTF-8 bytes, and the type is marked Json.
        /// </summary>
        public virtual async Task SendAdminAlert(AlertType alertType, AlertCode alertCode, AlertData alertData)
        {
            AlertPost alertPost = new AlertPost() { AlertType = alertType, AlertCode = alertCode, MetaDataType = VeltaLio.Tools.RemoteControl.BearerMessages.MetaData.None };

            if (alertData != null)
            {
                alertPost.MetaDataType = VeltaLio.Tools.RemoteControl.BearerMessages.MetaData.Json;
                alertPost.MetaData = alertData.GetAlertDataJsonBytesUtf8();
            }

            await SendAsync(alertPost).SuppressContextFlow();

        }
    }
}
