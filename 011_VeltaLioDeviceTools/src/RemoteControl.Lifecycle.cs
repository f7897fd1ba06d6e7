using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Configuration;
using VeltaLio.Diagnostics;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Tools.Messages;
using VeltaLio.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using ClipboardFormat = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard.ClipboardFormat;
using CodecElementsEnum = VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Codecs.CodecElementsEnum;

namespace VeltaLio.Device.Tools
{
    public partial class RemoteControl : IRemoteControlClientTool
    {
        #region Events
        private static readonly object NOTIFY_EVENT = new object();
        private static readonly object STATE_CHANGED_EVENT = new object();
        private static readonly object STREAMING_STATE_CHANGED_EVENT = new object();
        private static readonly object ELEVATE_FEATURE_EVENT = new object();
        private static readonly object ALERT_UPDATE_EVENT = new object();

        #endregion

        #region Clipboard Private Functions

        private void ProcessClipboardMessage(ClipboardMessagePost messagePost)
        {
            // Clipboard data is applied only when it is supported, allowed and the session is in
            // Control state. Otherwise the message is dropped silently.
            if (messagePost != null && IsClipboardSupported &&
                IsClipboardAllowed && RemoteControlState == RemoteControlState.Control)
            {
                // Formats other than PLAINTEXT and HTML, and compression values other than NONE
                // and GZIP, leave the text unset. SetText is still called for them.
                ClipboardDataObject clipboardDataObject = new ClipboardDataObject() { DataFormat = messagePost.DataFormat };

                if (messagePost.DataFormat == ClipboardFormat.PLAINTEXT)
                {
                    switch (messagePost.CompressionAlgorithm)
                    {
                        case VeltaLio.Tools.Messages.CompressionAlgorithm.NONE :
                            clipboardDataObject.PlainText = messagePost.PlainText;
                            break;
                        case VeltaLio.Tools.Messages.CompressionAlgorithm.GZIP :
                            // GZIP text arrives as binary. It is decompressed first and then
                            // decoded with the encoding the sender named.
                            var decompressedPlainText = FileHelper.GZipDecompress(messagePost.GetPlainTextBinary());
                            clipboardDataObject.PlainText = GetEncoding(messagePost.Encoding).GetString(decompressedPlainText);
                            break;
                    }
                }
                else if (messagePost.DataFormat == ClipboardFormat.HTML)
                {
                    switch (messagePost.CompressionAlgorithm)
                    {
                        case VeltaLio.Tools.Messages.CompressionAlgorithm.NONE:
                            clipboardDataObject.PlainText = messagePost.PlainText;
                            clipboardDataObject.HtmlText = messagePost.HtmlText;
                            break;
                        case VeltaLio.Tools.Messages.CompressionAlgorithm.GZIP:
                            var decompressedPlainText = FileHelper.GZipDecompress(messagePost.GetPlainTextBinary());
                            clipboardDataObject.PlainText = GetEncoding(messagePost.Encoding).GetString(decompressedPlainText);
                            var decompressedHtmlText = FileHelper.GZipDecompress(messagePost.GetHtmlTextBinary());
                            clipboardDataObject.HtmlText = GetEncoding(messagePost.Encoding).GetString(decompressedHtmlText);
                            break;
                    }
                }

                // With no clipboard on the injector the status stays null and nothing is logged.
                var sequenceStatus = inputInjector.Clipboard?.SetText(clipboardDataObject);
                if (sequenceStatus != null)
                {
                    Logger.LogVerbose(nameof(RemoteControl), nameof(ProcessClipboardMessage), $"ProcessMessage Status : {sequenceStatus.Value}");
                }
            }
        }

        private void ValidateClipboardSupport(FeatureCapability applyCapability)
        {
            if (applyCapability != null)
            {
                var clipboardCapability = applyCapability.rc.clipboard;
                if (clipboardCapability != null)
                {
                    // Support needs both the capability flag and the security descriptor. A null
                    // capability or clipboard section leaves the previous values untouched.
                    IsClipboardSupported = (clipboardCapability.supported && SecurityDescriptorService.Instance.IsFeatureSupportedSecurityDescriptor<RemoteControlActions>(RemoteControlActions.Clipboard));
                    ClipboardSupportedFormats = clipboardCapability.items;
                }
            }
        }

        /// <summary>
        /// Unknown values fall back to Encoding.Default, which is UTF-8 on .NET Core and the system
        /// ANSI code page on .NET Framework.
        /// </summary>
        private Encoding GetEncoding(DataEncoding encoding)
        {
            switch (encoding)
            {
                case DataEncoding.ASCII:
                    return Encoding.ASCII;
                case DataEncoding.UTF7:
                    return Encoding.UTF7;
                case DataEncoding.UTF8:
                    return Encoding.UTF8;
                case DataEncoding.UTF32:
                    return Encoding.UTF32;
                case DataEncoding.Unicode:
                    return Encoding.Unicode;
                case DataEncoding.BigEndianUnicode:
                    return Encoding.BigEndianUnicode;
                default:
                    return Encoding.Default;
            }
        }

        #endregion

        #region Methods
        public async Task DisconnectAsync()
        {
            // The rest of this method runs after the caller has regained control.
            await Task.Yield();

            DisposeStreamers();

            // An inactive tool cannot send, so its tool manager is disposed directly. An active
            // one sends a DisconnectRequest instead. The Disconnect event is raised in both cases.
            if (!IsActive)
            {
                toolManager?.Dispose();
            }
            else
            {
                DisconnectRequest request = new DisconnectRequest();
                await SendAsync(request).SuppressContextFlow();
            }

            NotifyEvent(RemoteControlEventIds.Disconnect);
        }


        #endregion

        #region VeltaLio.Tools.ProtocolStack.IClientTool Members

        public void Suspended()
        {
            Logger.Log("RemoteControl.Suspended", "DEBUG");
        }

        public void Resumed()
        {
            Logger.Log("RemoteControl.Resumed", "DEBUG");
        }
        #endregion

        #region Helpers

        /// <summary>
        /// This method never throws. It returns false when inactive, when there is no tool manager,
        /// or when the send throws.
        /// </summary>
        internal async Task<bool> SendAsync(BearerMessage msg)
        {
            try
            {
                if (IsActive && toolManager != null)
                {
                    return await toolManager.SendAsync(msg).SuppressContextFlow();
                }
                Logger.Log($"RemoteControl.SendAsync failed IsActive: {IsActive} toolManager not null : {toolManager != null}", "EXCEPTION");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log($"RemoteControl.SendAsync {ex}", "EXCEPTION");
                return false;
            }
        }

        /// <summary>
        /// Enumeration is lazy. A null list yields nothing, and encodings with no codec element are
        /// skipped.
        /// </summary>
        private IEnumerable<CodecElementsEnum> GetSupportedCodecElements()
        {
            if (supportedEncodings == null)
            {
                yield break;
            }

            foreach (var encoding in supportedEncodings)
            {
                switch (encoding)
                {
                    case ImageEncoding.Gif:
                        yield return CodecElementsEnum.gif;
                        break;
                    case ImageEncoding.Jpeg:
                        yield return CodecElementsEnum.jpeg;
                        break;
                    case ImageEncoding.Png:
                        yield return CodecElementsEnum.png;
                        break;
                    case ImageEncoding.Vp8:
                        yield return CodecElementsEnum.vp8;
                        break;
                    case ImageEncoding.H264:
                        yield return CodecElementsEnum.h264;
                        break;
                }
            }
        }

        #endregion

        private async Task ProcessMouseEventAsync(BearerMessage msg)
        {
            var mouseEvent = msg as MouseEventPost;
            // Mouse input is injected only for Post messages aimed at a display that passes
            // CanInject, and only in Control state. Anything else is dropped without a reply.
            if (mouseEvent != null && mouseEvent.MessageType == BearerMsgType.Post &&
                CanInject(mouseEvent.DisplayId, out var streamer) && RemoteControlState == RemoteControlState.Control)
            {
                // Move, Drag and Wheel are injected without awaiting the permission check. Clicks
                // and all other event types await it first.
                if (mouseEvent.Event != MouseEventType.Move && mouseEvent.Event != MouseEventType.Drag && mouseEvent.Event != MouseEventType.Wheel)
                {
                    await CheckInjectSecurityPermissionAsync().SuppressContextFlow();
                }

                // The streamer for that display maps stream coordinates to desktop coordinates.
                // Both axes receive X and Y because either result may depend on both.
                int desktopX = streamer.GetDesktopX(mouseEvent.X, mouseEvent.Y);
                int desktopY = streamer.GetDesktopY(mouseEvent.X, mouseEvent.Y);
                inputInjectionController.SendMouseCoordinates(desktopX, desktopY, mouseEvent.Event, mouseEvent.Data, mouseEvent.TimeOffset);
            }
        }

        /// <summary>
        /// Each streamer is disposed only by the caller that removed it. This keeps streamers from
        /// being disposed twice when DisconnectAsync and Dispose both run.
        /// </summary>
        private void DisposeStreamers()
        {
            foreach (var key in streamers.Keys)
            {
                if (streamers.TryRemove(key, out var streamer))
                {
                    streamer.Dispose();
                }
            }
        }

        async private void OnDisplaySettingChanged(object sender, DisplaySettingFeature e)
        {
            DisplaySettingsPost disSettingspost = new DisplaySettingsPost();
            disSettingspost.DisplaySetting = e;
            await SendAsync(disSettingspost).SuppressContextFlow();
        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            finally
            {
                // Drop runs even if the inner dispose throws.
                ProcessElevationUtil.Drop();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Handlers are detached before restore and dispose, so no display or cursor event
                // reaches a tool that is being torn down.
                if (displayCapture != null)
                {
                    displayCapture.DisplayChanged -= OnDisplayChanged;
                    displayCapture.CursorTypeChanged -= OnCursorTypeChanged;
                    // Safety net: best-effort restore of any desktop/cursor overrides still
                    // in effect when the tool is torn down.
                    Logger.LogInformation(nameof(RemoteControl), nameof(Dispose), "Dispose called. Attempting to restore desktop settings (safety net).");
                    displayCapture.RestoreDesktopSettings();
                }
                DisposeStreamers();
                if (inputInjector != null)
                {
                    // The clipboard handler is removed before the injector that raises it is
                    // disposed.
                    inputInjector.Clipboard.Event -= OnClipboardCopyEvent;
                    inputInjector.Dispose();
                }
                displayCapture?.Dispose();
                imaging?.Dispose();
                handlers.Dispose();
                displayChangeResetSemaphore?.Dispose();

                // Clearing these fields makes the null checks above skip them on a repeated call.
                displayCapture = null;
                inputInjector = null;
                imaging = null;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), nameof(Dispose), ex);
            }
        }

        #endregion

        public Task SendStreamingMetricsAsync(StreamingMetrics streamingMetrics)
        {
            return SendAsync(streamingMetrics);
        }

        public Task SendCodecParametersChangesAsync(CodecParametersChangedPost codecParametersChangedPost)
        {
            return SendAsync(codecParametersChangedPost);
        }

        private async Task HandleSecurityPolicy(BearerMessage msg)
        {
            var request = (msg as SecurityPolicyRequest);
            var xml = request.SecurityPolicyXml;
            XDocument policyDoc = XDocument.Parse(xml);
            // Elements match only in this namespace, so blocks without it are ignored.
            XNamespace ns3 = "http://veltalio.com/XMLSchema/device/SecurityPolicy10";
            var securityPolicyXML = policyDoc.Elements(ns3 + "security-policy");
            // The policy elements are persisted before any block is applied.
            SettingsDataContainer.Local.WriteObject("securitypolicy.json", securityPolicyXML);
            var result = policyDoc.Elements(ns3 + "security-policy").SelectMany(x => x.Elements(ns3 + "policy-block"));
            foreach (var policyBlock in result)
            {
                // The first attribute of each policy block is read as base-16 text. Only a block
                // whose value equals 0x8001 changes the enabled features, and all other blocks are
                // passed over. Text that is not hex makes Convert throw before any response is
                // sent.
                if (Convert.ToInt32(policyBlock.FirstAttribute.Value, 16) == 0x8001)
                {
                    string policyFeatures = policyBlock.Element(ns3 + "access-control").Attribute("enabled-features").Value;
                    // Features are re-read only on a new session handle, while none are set yet,
                    // or when no persisted state or mode exists. Otherwise the values already in
                    // effect for this session are kept.
                    if (!ClientPolicyInformation.IsSameSessionHandle || EnabledFeatures == 0 || string.IsNullOrEmpty(SettingsDataContainer.Local.GetValue<string>("RemoteControlState")) || string.IsNullOrEmpty(SettingsDataContainer.Local.GetValue<string>("RemoteControlMode")))
                    {
                        // Invariant culture keeps the decimal parse independent of the device
                        // locale, so "5" gives 5 everywhere.
                        EnabledFeatures = Convert.ToInt64(policyFeatures, CultureInfo.InvariantCulture);
                        Logger.Log($"RemoteControl.OnMessageReceived ClassID:{(RemoteControlClassID)msg.ClassID} DevRemoteControl EnabledFeatures={EnabledFeatures}", "DEBUG");
                        RemoteControlMode = GetRemoteControlMode(EnabledFeatures);
                    }
                }
            }
            // The response always carries code 0, whichever blocks matched.
            var resp = new SecurityPolicyResponse(request)
            {
                ResponseCode = { Data = 0 }
            };
            await SendAsync(resp).SuppressContextFlow();
        }

        /// <summary>
        /// Handles display configuration changes (resolution, orientation, display addition/removal).
        /// Ensures a fresh screen streamer is created for updated display parameters.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async private void OnDisplayChanged(object sender, DisplayChangedEventArgs e)
        {
            var msg = new DisplayChanged
            {
                Device =
                {
                    Id = e.Device.Id,
                    Name = e.Device.Name,
                    IsPrimary = e.Device.IsPrimary,
                    Width = e.Device.Bounds.Width,
                    Height = e.Device.Bounds.Height
                }
            };

            foreach (var n in e.Device.Properties)
            {
                msg.Device.AddProperty(n.Key, n.Value);
            }

            msg.Reason = e.Reason;

            // Local streamer state is updated before the console is told, and a reset is awaited
            // to finish first.
            if (e.Reason == DisplayChangedReason.Removed)
            {
                HandleDisplayRemoved(e.Device.Id);
            }
            else if (e.Reason == DisplayChangedReason.Attached)
            {
                HandleDisplayAttached(e.Device);
            }
            else if (e.Reason == DisplayChangedReason.Reset || e.Reason == DisplayChangedReason.SettingsChanged)
            {
                await HandleDisplayResetAsync(e.Device);
            }

            Logger.LogVerbose(nameof(RemoteControl), nameof(OnDisplayChanged), $"Send to Console - Reason: {msg.Reason}; Name: {msg.Device.Name}; Id: {msg.Device.Id}; IsPrimary: {msg.Device.IsPrimary}; Width * Height: {msg.Device.Width} * {msg.Device.Height}");
            await SendAsync(msg).SuppressContextFlow();
            NotifyEvent(RemoteControlEventIds.DisplayChanged);
        }
    }
}
