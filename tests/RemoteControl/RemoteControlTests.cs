using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using VeltaLio.Auth.SecurityDescriptor;
using VeltaLio.Configuration;
using VeltaLio.Device.Tools;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.ProtocolStack;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Tools.RemoteControl.DeviceInformation;
using VeltaLio.Utils;
using Xunit;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Codecs;

namespace VeltaLio.Tests.RemoteControl
{
    /// <summary>
    /// Tests that use SettingsDataContainer.Local run one at a time.
    /// </summary>
    [CollectionDefinition("SettingsDataContainer", DisableParallelization = true)]
    public class SettingsDataContainerCollection
    {
    }

    /// <summary>
    /// The tool as the session makes it (registered factory, its own message processor) over fake
    /// displays, input and session; every message goes in through OnMessageReceived.
    /// </summary>
    [Collection("SettingsDataContainer")]
    public class RemoteControlTests : IDisposable
    {
        private readonly ToolSession session;
        private readonly FakeDisplayCapture capture = new FakeDisplayCapture();
        private readonly FakeInput input = new FakeInput();
        private readonly IRemoteControlClientTool tool;

        private readonly string settings = Path.Combine(Path.GetTempPath(), "veltalio-rc-" + Path.GetRandomFileName());

        public RemoteControlTests()
        {
            SettingsDataContainer.SetLocalContainer(settings);
            // A server without access lists: the descriptor allows every feature.
            SecurityDescriptorService.Instance.SessionHandleApiVersion = 0;
            SecurityDescriptorService.Instance.SecurityDescriptor = null;
            capture.Displays.Add(new FakeDisplay(0, new Rectangle(0, 0, 64, 48)) { IsPrimary = true });
            capture.Displays.Add(new FakeDisplay(1, new Rectangle(64, 0, 32, 32)));
            VeltaLio.Device.Tools.RemoteControl.Register(null, () => capture, () => input);
            session = new ToolSession(ModuleIdentifiers.DevRemoteControl, false);
            tool = (IRemoteControlClientTool)session.Tool;
        }

        public void Dispose()
        {
            tool.Dispose();
            SettingsDataContainer.SetLocalContainer((IPersistentDataContainer)null);
            if (Directory.Exists(settings))
                Directory.Delete(settings, true);
        }

        private void Receive(BearerMessage msg) => session.Receive(msg);

        private void ApplyPolicy(RemoteControlActions features)
        {
            var xml = "<security-policy xmlns=\"http://veltalio.com/XMLSchema/device/SecurityPolicy10\"><policy-block id=\"8001\">" +
                      $"<access-control enabled-features=\"{(long)features}\"/></policy-block></security-policy>";
            Receive(new SecurityPolicyRequest { SecurityPolicyXml = xml });
            Assert.NotNull(session.Next<SecurityPolicyResponse>());
        }

        private void GrantControl()
        {
            ApplyPolicy(RemoteControlActions.RemoteView | RemoteControlActions.RemoteControl);
            Receive(new RequestFeatureRequest { FeatureId = 8 });
            Assert.True(SpinWait.SpinUntil(() => tool.RemoteControlElevateType == ElevateRequestType.RequestControl, 5000));
            tool.ElevateFeatureResponse((int)ElevateRequestType.RequestControl, true).Wait();
            Assert.Equal(ResponseCode.ACCEPTED, session.Next<RequestFeatureResponse>().Status);
        }

        private ImageFramePost StartStreaming(int displayId)
        {
            Receive(new StartStreamingRequest { DisplayId = displayId });
            Assert.Equal(ResponseCode.ACCEPTED, session.Next<StartStreamingResponse>().Status);
            return session.Next<ImageFramePost>();
        }

        private static Bitmap Decode(ImageFramePost frame) => new Bitmap(new MemoryStream(frame.Image));

        [Fact]
        public void FeatureCapabilityRequestIsAnsweredWithTheDeviceCapability()
        {
            Receive(new FeatureCapabilityRequest());

            var capability = FeatureCapability.Parse(session.Next<FeatureCapabilityResponse>().capabilityList.Data);
            Assert.Equal(CodecElementsEnum.PNG, Assert.Single(capability.rc.codecs.items));
            Assert.Equal(64, capability.device.ScreenWidth);
            Assert.True(capability.rc.mouse.supported);
            Assert.Contains(capability.rc.codecInfo.Items, p => p.RefCodecName == "Png" && p.ParametersDict["selected-frame-rate"] == "16");
        }

        [Fact]
        public void SecurityPolicySetsTheModeFromTheRemoteControlBlock()
        {
            ApplyPolicy(RemoteControlActions.RemoteView | RemoteControlActions.Clipboard);

            Assert.Equal(RemoteControlMode.RemoteViewOnly, tool.RemoteControlMode);
        }

        [Fact]
        public void FeatureRequestWaitsForTheUserAndADenialKeepsTheTechnicianWatching()
        {
            ElevateRequestEventArgs asked = null;
            tool.ElevateRequestEvent += (s, e) => asked = e;
            ApplyPolicy(RemoteControlActions.RemoteView | RemoteControlActions.RemoteControl);
            var request = new RequestFeatureRequest { FeatureId = 8 };

            Receive(request);
            Assert.True(SpinWait.SpinUntil(() => asked != null, 5000));
            Assert.Equal((int)ElevateRequestType.RequestControl, asked.ElevateType);
            Assert.Equal(request.SequenceNumber, asked.ReferenceId);
            Assert.Null(session.Next<RequestFeatureResponse>(500));

            tool.ElevateFeatureResponse(asked.ElevateType, false).Wait();
            var answer = session.Next<RequestFeatureResponse>();
            Assert.Equal(ResponseCode.REJECTED, answer.Status);
            Assert.Equal(request.SequenceNumber, answer.SequenceNumber);
            Assert.Equal(RemoteControlState.View, tool.RemoteControlState);
        }

        [Fact]
        public void UserRevokingControlTellsTheConsole()
        {
            GrantControl();
            Assert.Equal(RemoteControlState.Control, tool.RemoteControlState);

            tool.ElevateFeatureResponse((int)ElevateRequestType.RevokeControl, true).Wait();

            Assert.Equal(8, session.Next<RevokeFeaturePost>().FeatureId);
            Assert.Equal(RemoteControlState.View, tool.RemoteControlState);
        }

        [Fact]
        public void NoModeNoFeatureRequestAnswer()
        {
            var asked = false;
            tool.ElevateRequestEvent += (s, e) => asked = true;

            Receive(new RequestFeatureRequest { FeatureId = 8 });

            Assert.Null(session.Next<BearerMessage>(500));
            Assert.False(asked);
        }

        [Fact]
        public void StartStreamingSendsPngFramesAndStopEndsThem()
        {
            var frame = StartStreaming(0);

            Assert.Equal(0, frame.DisplayId);
            Assert.Equal(ImgEncoding.PNG, frame.Encoding);
            using (var image = Decode(frame))
            {
                Assert.Equal(new Size(64, 48), image.Size);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(10, 10).ToArgb());
            }
            Assert.Equal(StreamingState.Streaming, tool.GetStreamingState(0));

            Receive(new StopStreamingRequest { DisplayId = 0 });
            Assert.Equal(ResponseCode.ACCEPTED, session.Next<StopStreamingResponse>().Status);
            Assert.Equal(StreamingState.Idle, tool.GetStreamingState(0));
            capture.Displays[0].Paint(Color.Blue);
            Assert.Null(session.Next<ImageFramePost>(500));
        }

        [Fact]
        public void ConsoleScalingFactorIsReadWithItsDotUnderACommaCulture()
        {
            var parameters = VeltaLio.Device.Tools.Encoders.CodecParametersUtils.GetDefaultCodecParameters(capture.Displays[0], ImageEncoding.Png, false).ParametersDict;
            parameters["selected-scaling-factor"] = "0.5";
            var options = new BitmapEncoderOptions();
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(VeltaLio.Device.Tools.Encoders.CodecParametersUtils.TryGetBitmapEncoderOptionsFromDictionary(parameters, ref options));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(0.5f, options.ScaleFactor);
        }

        [Fact]
        public void CapabilityTextWithoutALevelKeepsTheDefaultResolutionAndResizeLevels()
        {
            var defaults = new FeatureCapabilityStruct();
            var capability = new FeatureCapabilityStruct("RC.Img.Rsl = true\nRC.Img.Resize = true");
            Assert.True(capability.Img.Resolution.Supported && capability.Img.Resize.Supported);
            Assert.Equal(defaults.Img.Resolution.MaxLevel, capability.Img.Resolution.MaxLevel);
            Assert.Equal(defaults.Img.Resize.MaxLevel, capability.Img.Resize.MaxLevel);
        }

        [Fact]
        public void UnchangedScreenSendsNothingUntilTheConsoleAsksForAFullFrame()
        {
            var first = StartStreaming(0);
            Assert.Null(session.Next<ImageFramePost>(500));

            Receive(new ImageFramePost());

            Assert.True(session.Next<ImageFramePost>().FrameId > first.FrameId);
        }

        [Fact]
        public void PausedStreamSendsNoFramesUntilResumed()
        {
            StartStreaming(0);

            Receive(new PauseStreamingRequest { DisplayId = 0 });
            Assert.Equal(ResponseCode.ACCEPTED, session.Next<PauseStreamingResponse>().Response);
            Assert.Equal(StreamingState.Paused, tool.GetStreamingState(0));
            capture.Displays[0].Paint(Color.Green);
            Assert.Null(session.Next<ImageFramePost>(500));

            Receive(new ResumeStreamingRequest { DisplayId = 0 });
            Assert.Equal(ResponseCode.ACCEPTED, session.Next<ResumeStreamingResponse>().Response);
            using (var image = Decode(session.Next<ImageFramePost>()))
            {
                Assert.Equal(Color.Green.ToArgb(), image.GetPixel(1, 1).ToArgb());
            }
        }

        [Fact]
        public void SwitchDisplayStreamsTheOtherDisplay()
        {
            StartStreaming(0);

            Receive(new SwitchDisplayRequest { Device = 1 });

            Assert.True(session.Next<SwitchDisplayResponse>().Accepted);
            Assert.Equal(1, session.Next<ImageFramePost>().DisplayId);
            Assert.Equal(StreamingState.Idle, tool.GetStreamingState(0));
            Assert.Equal(1, tool.GetCurrentDisplayId());
        }

        [Fact]
        public void ResetStreamingAnswersWithTheCapabilityAndTheResetPost()
        {
            Receive(new ResetStreamingRequest());

            Assert.NotNull(session.Next<ResetStreamingResponse>());
            Assert.Equal("2.1", FeatureCapability.Parse(session.Next<FeatureCapabilityPost>().capabilityList.Data).ProtocolVersion);
            Assert.NotNull(session.Next<ResetStreamingPost>());
        }

        [Fact]
        public void AlertFromTheConsoleReachesTheAgent()
        {
            AlertUpdateEventArgs alert = null;
            tool.AlertUpdateEvent += (s, e) => alert = e;

            Receive(new AlertPost { AlertType = AlertType.RECORDING });

            SpinWait.SpinUntil(() => alert != null, 5000);
            Assert.Equal(AlertType.RECORDING, alert.Alert);
            Assert.Equal(AlertType.RECORDING, tool.RemoteControlAlert);
        }

        [Fact]
        public void TimeSyncRequestIsStampedAndAResponseSetsTheClockOffset()
        {
            var request = new TimeSyncRequest();
            Receive(request);
            var response = session.Next<TimeSyncResponse>();
            Assert.Equal(request.Data.TimestampOriginateMilliSeconds, response.Data.TimestampOriginateMilliSeconds);
            Assert.True(response.Data.TimestampTransmitMilliSeconds >= response.Data.TimestampReceiveMilliSeconds);

            var now = TimeSyncRequest.GetUtcNowMillisecondsFromEpoch();
            var fromConsole = new TimeSyncResponse(new TimeSyncRequest());
            fromConsole.Data.TimestampOriginateMilliSeconds = now - 100;
            fromConsole.Data.TimestampReceiveMilliSeconds = now + 60000;
            fromConsole.Data.TimestampTransmitMilliSeconds = now + 60000;
            Receive(fromConsole);
            SpinWait.SpinUntil(() => TimeSyncConsole.ClockOffsetMilliseconds > 59000, 5000);
            Assert.InRange(TimeSyncConsole.ClockOffsetMilliseconds, 59000, 60100);
        }

        [Fact]
        public void ClipboardTextIsPastedOnlyUnderControlWithClipboardAllowed()
        {
            var capability = new FeatureCapability();
            capability.rc.clipboard.supported = true;
            capability.rc.clipboard.items.Add(ClipboardFormat.Text);
            Receive(new ApplyCapabilityRequest { Capabilities = VeltaLio.Serialization.Xml.Serialize(capability) });
            Assert.Equal(ApplyCapabilityResponseCode.Accepted, session.Next<ApplyCapabilityResponse>().ResponseCode);

            Receive(new ClipboardMessagePost { DataFormat = ClipboardFormat.Text, PlainText = "too early" });
            Assert.False(input.Pasted.TryTake(out _, 500));

            GrantControl();
            Receive(new RequestFeatureRequest { FeatureId = (long)RemoteControlActions.Clipboard });
            tool.ElevateFeatureResponse((int)ElevateRequestType.ClipboardRequest, true).Wait();
            var text = new string('x', 3000);
            var zipped = new ClipboardMessagePost { DataFormat = ClipboardFormat.Text, CompressionAlgorithm = CompressionAlgorithm.GZip, Encoding = DataEncoding.UTF8 };
            zipped.SetPlainTextBinary(FileHelper.GZipCompress(System.Text.Encoding.UTF8.GetBytes(text)));
            Receive(zipped);

            Assert.True(input.Pasted.TryTake(out var pasted, 5000));
            Assert.Equal(text, pasted.PlainText);
        }

        [Fact]
        public void MouseEventsAreInjectedOnlyUnderControlAtTheDesktopPoint()
        {
            StartStreaming(1);
            var move = new MouseEventPost { DisplayId = 1, Event = MouseEventType.LeftDown, X = 16, Y = 31 };

            Receive(move);
            Assert.False(input.MouseEvents.TryTake(out _, 500));

            GrantControl();
            Receive(move);
            Assert.True(input.MouseEvents.TryTake(out var injected, 5000));
            Assert.Equal(MouseOptions.LeftDown, injected.options);
            Assert.Equal(80 * 0xffff / 95, injected.x);
            Assert.Equal(0xffff * 31 / 47, injected.y);
        }

        [Fact]
        public void KeysAreTypedOnlyUnderControlOneAfterAnotherOrHeldTogether()
        {
            StartStreaming(0);
            var early = new VirtualKeyRequest();
            early.AddKey(0x41);
            Receive(early);
            Assert.Equal(VirtualKeyResponse.ErrorCodes.Failed, session.Next<VirtualKeyResponse>().ErrorCode);

            GrantControl();
            var typed = new VirtualKeyPost();
            typed.AddKey(0x48);
            typed.AddKey(0x49);
            Receive(typed);
            var chord = new SpecialKeyPost();
            chord.AddKey(0x11);
            chord.AddKey(0x2E);
            Receive(chord);

            var keys = new System.Collections.Generic.List<(ushort, KeyEventType)>();
            while (keys.Count < 6 && input.Keys.TryTake(out var key, 5000))
                keys.Add((key.KeyCode, key.Event));
            Assert.Equal(new[] { ((ushort)0x48, KeyEventType.Press), ((ushort)0x49, KeyEventType.Press), ((ushort)0x11, KeyEventType.Down),
                ((ushort)0x2E, KeyEventType.Down), ((ushort)0x2E, KeyEventType.Up), ((ushort)0x11, KeyEventType.Up) }, keys);
        }

        [Fact]
        public void KeyCodeMappingAndLayoutMappingGoThroughTheKeyboard()
        {
            Receive(new SetKeyCodesRequest { Encoding = SetKeyCodesRequest.KeyEncodingFormat.Json, KeyMaps = "{\"os\":\"test\",\"mapping\":{\"a\":{\"keycode\":38,\"virtualkey\":65}}}" });
            Assert.Equal(SetKeyCodesResponse.SetKeyStatus.Success, session.Next<SetKeyCodesResponse>().Status);
            Assert.Equal(38, input.KeyCodes.GetKeyCode(65));
            Receive(new SetKeyCodesRequest { Encoding = SetKeyCodesRequest.KeyEncodingFormat.Json, KeyMaps = "not json" });
            Assert.Equal(SetKeyCodesResponse.SetKeyStatus.Failure, session.Next<SetKeyCodesResponse>().Status);

            Receive(new GetKeyboardLayoutMappingRequest { KeyLayout = "00000409" });
            Assert.Equal("{\"65\":\"a\"}", session.Next<GetKeyboardLayoutMappingResponse>().KeyLayoutJson);
        }

        [Fact]
        public void ScrollTurnsTheMouseWheelUnderControl()
        {
            StartStreaming(0);
            GrantControl();

            Receive(new ScrollRequest { WheelDirection = ScrollDirection.Down, NumberOfJumps = 2, DisplayId = 0 });

            Assert.Equal(ScrollResponse.ErrorCodes.OK, session.Next<ScrollResponse>().ErrorCode);
            Assert.True(input.MouseEvents.TryTake(out var wheel, 5000));
            Assert.Equal((MouseOptions.Wheel, -240), (wheel.options, wheel.data));
        }

        [Fact]
        public void TouchTapsAtTheDesktopPointAndAnUnsupportedGestureSaysSo()
        {
            StartStreaming(1);
            GrantControl();

            Receive(new ClickCoordinateRequest { X = 16, Y = 31, DisplayId = 1 });
            Receive(new SwipeGestureRequest { X1 = 1, Y1 = 1, X2 = 9, Y2 = 9, DisplayId = 1 });

            Assert.Equal(ClickCoordinateResponse.ErrorCodes.OK, session.Next<ClickCoordinateResponse>().ErrorCode);
            Assert.True(input.Taps.TryTake(out var tap, 5000));
            Assert.Equal(new Point(80 * 0xffff / 95, 0xffff * 31 / 47), tap);
            Assert.Equal(SwipeGestureResponse.ErrorCodes.Failed, session.Next<SwipeGestureResponse>().ErrorCode);
        }

        [Fact]
        public void GetDisplaysListsTheDisplaysWithTheirDesktopBounds()
        {
            Receive(new GetDisplaysRequest());

            var displays = session.Next<GetDisplaysResponse>().Displays.ToList();
            Assert.Equal(new[] { 0, 1 }, displays.Select(d => d.Id));
            Assert.Equal((64, 0, 32, 32, false), (displays[1].X, displays[1].Y, displays[1].Width, displays[1].Height, displays[1].IsPrimary));
        }

        [Fact]
        public void DesktopRequestsAreAnsweredWithWhatTheCaptureDid()
        {
            Receive(new OptimizeStreamingRequest { DisplayId = 0 });
            Receive(new DisplaySettingsRequest { DisplaySetting = { FeatureName = DisplaySettingsFeatureName.SystemAnimation, FeatureValue = 1 } });
            Receive(new DisplaySettingsRequest { DisplaySetting = { FeatureName = DisplaySettingsFeatureName.GrayScale, FeatureValue = 1 } });
            Receive(new CurtainModeRequest { CurtainMode = CurtainModes.OverlayEnabled });
            Receive(new ScreenPreviewControlRequest { EnableScreenPreview = true, ThumbnailWidth = 200 });

            Assert.Equal(ResponseCode.ACCEPTED, session.Next<OptimizeStreamingResponse>().Status);
            Assert.True(capture.Optimized);
            Assert.Equal(ResponseCode.ACCEPTED, session.Next<DisplaySettingsResponse>().Status);
            Assert.True(capture.Animations);
            Assert.Equal(ResponseCode.REJECTED, session.Next<DisplaySettingsResponse>().Status);
            Assert.Equal(ResponseCode.REJECTED, session.Next<CurtainModeResponse>().Response);
            Assert.Equal(ResponseCode.REJECTED, session.Next<ScreenPreviewControlResponse>().Status);
        }

        [Fact]
        public void DeviceInformationExtensionIsAnswered()
        {
            Receive(new DeviceExtensionRequest { Extension = FeatureCapability.RC.DeviceExtension.DeviceExtensionEnum.DEVINFO });

            Assert.Equal("DEVINFO", session.Next<DeviceExtensionResponse>().Extension.Name);
        }

        [Fact]
        public void ApplicationsStartOnlyWithShortcutsEnabledAndUninstallAnswersTheCapture()
        {
            Receive(new ExecuteApplicationRequest { ApplicationName = "tool", ApplicationPath = "/bin/true" });
            Assert.Equal(ExecuteAppResponse.PermissionDenied, session.Next<ExecuteApplicationResponse>().Response);

            ApplyPolicy(RemoteControlActions.RemoteView | RemoteControlActions.Shortcuts);
            Receive(new ExecuteApplicationRequest { ApplicationName = "tool", ApplicationPath = "/bin/true" });
            Receive(new OpenApplicationRequest { AppName = "/bin/echo" });
            Receive(new UninstallApplicationRequest { ApplicationName = "some.app" });

            Assert.Equal(ExecuteAppResponse.Success, session.Next<ExecuteApplicationResponse>().Response);
            Assert.Equal(OpenApplicationResponse.ErrorCodes.OK, session.Next<OpenApplicationResponse>().ErrorCode);
            Assert.Equal(new[] { "/bin/true", "/bin/echo" }, capture.Launched);
            var uninstall = session.Next<UninstallApplicationResponse>();
            Assert.Equal((UninstallationResponseCode.Failed, "not some.app"), (uninstall.ResponseCode, uninstall.Message));
        }

        [Fact]
        public void SnapshotIsTakenOnlyOnceTheUserAllowedIt()
        {
            Receive(new SnapshotRequest { DisplayId = 1 });
            Assert.Null(session.Next<SnapshotResponse>().Bitmap);

            ApplyPolicy(RemoteControlActions.RemoteView);
            Receive(new RequestFeatureRequest { FeatureId = (long)RemoteControlActions.Snapshot });
            tool.ElevateFeatureResponse((int)ElevateRequestType.SnapshotRequest, true).Wait();
            Receive(new SnapshotRequest { DisplayId = 1 });

            using (var image = new Bitmap(new MemoryStream(session.Next<SnapshotResponse>().Bitmap)))
            {
                Assert.Equal(new Size(32, 32), image.Size);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(3, 3).ToArgb());
            }
        }

        [Fact]
        public void WhiteboardDrawingReachesTheAgentOnlyWithTheWhiteboardEnabled()
        {
            var drawn = new System.Collections.Concurrent.BlockingCollection<WhiteboardInfo>();
            Action<WhiteboardInfo> onDrawing = drawn.Add;
            WhiteBoardEvent.Event += onDrawing;
            try
            {
                var circle = new WhiteBoardCirclePost { DisplayId = 1 };
                circle.WhiteBoardColor.R.Data = 255;
                circle.WhiteBoardColor.A.Data = 255;
                Receive(circle);
                Assert.False(drawn.TryTake(out _, 500));

                ApplyPolicy(RemoteControlActions.RemoteView | RemoteControlActions.WhiteBoard);
                Receive(circle);
                Assert.True(drawn.TryTake(out var info, 5000));
                Assert.Equal((WhiteboardInfo.WhiteBoardCommand.Ellipse, 1, Color.Red.ToArgb(), 2), (info.command, info.displayId, info.color.ToArgb(), info.BoundsArr.Length));
            }
            finally
            {
                WhiteBoardEvent.Event -= onDrawing;
            }
        }

        [Fact]
        public void PingIsAnsweredWithTheConsoleTimeAndTheDeviceTime()
        {
            var ping = new PingRequest();
            ping.ServerTime.Data = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            Receive(ping);

            var pong = session.Next<PingResponse>();
            Assert.Equal(ping.ServerTime.Data, pong.ServerTime.Data);
            Assert.InRange(pong.ClientTime.Data, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }
    }
}
