using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using VeltaLio.Device.Sys;
using VeltaLio.Diagnostics;
using VeltaLio.Serialization;
using VeltaLio.Tools.Messages;
using VeltaLio.Tools.RemoteControl.BearerMessages;
using VeltaLio.Utils;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.DeviceExtension;
using SessionDisplaySettings = VeltaLio.Configuration.SessionInfo.DisplaySettings;
using SessionInfoDataContainer = VeltaLio.Configuration.SessionInfo.SessionInfoDataContainer;

namespace VeltaLio.Device.Tools
{
    /// <summary>
    /// The console's keyboard, scroll and touch input, and its requests for the device's displays,
    /// desktop, applications, snapshots and drawings: each handed to the device member that does
    /// the work and, for a request, answered with its response.
    /// </summary>
    public partial class RemoteControl
    {
        /// <summary>
        /// Radius, in pixels, of the technician's touch.
        /// </summary>
        private const int TouchRadius = 1;

        /// <summary>
        /// JPEG quality (0-100) of the screen previews.
        /// </summary>
        private const long ScreenPreviewQuality = 75;

        /// <summary>
        /// One wheel notch, as Windows counts the wheel.
        /// </summary>
        private const int WheelDelta = 120;

        /// <summary>
        /// Input reaches the device under the mouse's gate: control granted, and the display
        /// streaming.
        /// </summary>
        private bool CanInjectUnderControl(int displayId, out ScreenStreamer streamer)
        {
            return CanInject(displayId, out streamer) && RemoteControlState == RemoteControlState.Control;
        }

        /// <summary>
        /// A failing device call is logged and answers false, so the console still gets its answer.
        /// </summary>
        private static bool Try(string what, Func<bool> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(RemoteControl), what, ex);
                return false;
            }
        }

        /// <summary>
        /// VIRTUAL_KEY keys are pressed one after another; SPECIAL_KEY keys are held together and
        /// let go in reverse order (a chord such as Ctrl+Alt+Del).
        /// </summary>
        private async Task HandleVirtualKey(BearerMessage msg)
        {
            var keys = (msg as VirtualKeyRequest)?.GetKeys() ?? (msg as VirtualKeyPost)?.GetKeys() ?? ((SpecialKeyPost)msg).GetKeyList();
            var events = msg is SpecialKeyPost
                ? keys.Select(k => new KeyEvent { KeyCode = k, Event = KeyEventType.Down }).Concat(keys.Reverse().Select(k => new KeyEvent { KeyCode = k, Event = KeyEventType.Up }))
                : keys.Select(k => new KeyEvent { KeyCode = k, Event = KeyEventType.Press });
            var injected = false;
            if (inputInjector.Keyboard != null && CanInjectUnderControl(currentDisplayID, out _))
            {
                await CheckInjectSecurityPermissionAsync().SuppressContextFlow();
                injected = inputInjector.Keyboard.Keys(0, events.ToList()) == Result.Ok;
            }

            if (msg is VirtualKeyRequest request)
            {
                await SendAsync(new VirtualKeyResponse(request) { ErrorCode = injected ? VirtualKeyResponse.ErrorCodes.OK : VirtualKeyResponse.ErrorCodes.Failed }).SuppressContextFlow();
            }
        }

        /// <summary>
        /// The console's key-code mapping (JSON, as the capability offers) for the keys it sends.
        /// </summary>
        private async Task HandleSetKeyCodes(BearerMessage msg)
        {
            var request = (SetKeyCodesRequest)msg;
            var set = request.Encoding == SetKeyCodesRequest.KeyEncodingFormat.Json && inputInjector.Keyboard != null &&
                      Try(nameof(HandleSetKeyCodes), () => inputInjector.Keyboard.SetKeyCodes(Json.Deserialize<KeyCodeMapping>(request.KeyMaps)) == Result.Ok);
            await SendAsync(new SetKeyCodesResponse(request) { Status = set ? SetKeyCodesResponse.SetKeyStatus.Success : SetKeyCodesResponse.SetKeyStatus.Failure }).SuppressContextFlow();
        }

        private async Task HandleGetKeyboardLayoutMapping(BearerMessage msg)
        {
            var request = (GetKeyboardLayoutMappingRequest)msg;
            var response = new GetKeyboardLayoutMappingResponse(request);
            string mapping = null;
            if (inputInjector.Keyboard?.GetKeyboardLayoutMapping(request.KeyLayout, out mapping) == Result.Ok)
            {
                response.KeyLayoutJson = mapping;
            }
            await SendAsync(response).SuppressContextFlow();
        }

        /// <summary>
        /// Each jump turns the mouse wheel one notch, up and right forward.
        /// </summary>
        private async Task HandleScroll(BearerMessage msg)
        {
            var request = (ScrollRequest)msg;
            var horizontal = request.WheelDirection == ScrollDirection.Left || request.WheelDirection == ScrollDirection.Right;
            var forward = request.WheelDirection == ScrollDirection.Up || request.WheelDirection == ScrollDirection.Right;
            var scrolled = CanInjectUnderControl(request.DisplayId, out _) &&
                           inputInjector.Mouse?.Event(0, 0, horizontal ? MouseOptions.HWheel : MouseOptions.Wheel, (forward ? 1 : -1) * WheelDelta * Math.Max(1, (int)request.NumberOfJumps), 0) == Result.Ok;
            await SendAsync(new ScrollResponse(request) { ErrorCode = scrolled ? ScrollResponse.ErrorCodes.OK : ScrollResponse.ErrorCodes.Failed }).SuppressContextFlow();
        }

        /// <summary>
        /// Taps, holds and swipes at points of the streamed display, in the absolute coordinates
        /// the mouse also takes. A device without touch fails them, and a request says so.
        /// </summary>
        private async Task HandleTouch(BearerMessage msg)
        {
            Result Touch(int displayId, Func<ITouchInput, Func<int, int, Point>, Result> touch)
            {
                if (inputInjector.Touch == null || !CanInjectUnderControl(displayId, out var streamer))
                {
                    return Result.Error;
                }
                return touch(inputInjector.Touch, (x, y) => inputInjectionController.ToAbsolute(streamer.GetDesktopX(x, y), streamer.GetDesktopY(x, y)) ?? Point.Empty);
            }

            switch (msg)
            {
                case ClickAndHoldPost hold:
                    Touch(hold.DisplayId, (t, at) => { var p = at(hold.X, hold.Y); return t.Hold(p.X, p.Y, TouchRadius); });
                    break;
                case ClickCoordinatePost tap:
                    Touch(tap.DisplayId, (t, at) => { var p = at(tap.X, tap.Y); return t.Tap(p.X, p.Y, TouchRadius); });
                    break;
                case ClickCoordinatePostEx tap:
                    Touch(tap.DisplayId, (t, at) => { var p = at(tap.X, tap.Y); return t.Tap(p.X, p.Y, TouchRadius); });
                    break;
                case ClickCoordinateRequest tap:
                    var tapped = Touch(tap.DisplayId, (t, at) => { var p = at(tap.X, tap.Y); return t.Tap(p.X, p.Y, TouchRadius); }) == Result.Ok;
                    await SendAsync(new ClickCoordinateResponse(tap) { ErrorCode = tapped ? ClickCoordinateResponse.ErrorCodes.OK : ClickCoordinateResponse.ErrorCodes.Failed }).SuppressContextFlow();
                    break;
                case SwipeGesturePost swipe:
                    Touch(swipe.DisplayId, (t, at) => { var (from, to) = (at(swipe.X1, swipe.Y1), at(swipe.X2, swipe.Y2)); return t.Swipe(from.X, from.Y, to.X, to.Y, TouchRadius, swipe.AccelerationRatio); });
                    break;
                case SwipeGestureRequest swipe:
                    var swiped = Touch(swipe.DisplayId, (t, at) => { var (from, to) = (at(swipe.X1, swipe.Y1), at(swipe.X2, swipe.Y2)); return t.Swipe(from.X, from.Y, to.X, to.Y, TouchRadius, swipe.AccelerationRatio); }) == Result.Ok;
                    await SendAsync(new SwipeGestureResponse(swipe) { ErrorCode = swiped ? SwipeGestureResponse.ErrorCodes.OK : SwipeGestureResponse.ErrorCodes.Failed }).SuppressContextFlow();
                    break;
            }
        }

        /// <summary>
        /// The displays in the session's order, with their desktop bounds.
        /// </summary>
        private async Task HandleGetDisplays(BearerMessage msg)
        {
            var response = new GetDisplaysResponse((GetDisplaysRequest)msg);
            foreach (var display in GetDisplays())
            {
                var device = new DisplayDevice { Id = display.Id, Name = display.Name, X = display.Bounds.X, Y = display.Bounds.Y, Width = display.Bounds.Width, Height = display.Bounds.Height, IsPrimary = display.IsPrimary };
                foreach (var property in display.Properties)
                {
                    device.AddProperty(property.Key, property.Value);
                }
                response.Add(device);
            }
            await SendAsync(response).SuppressContextFlow();
        }

        /// <summary>
        /// Previews are turned on when the active display can make them. No message of the tool
        /// carries the thumbnails.
        /// </summary>
        private async Task HandleScreenPreviewControl(BearerMessage msg)
        {
            var request = (ScreenPreviewControlRequest)msg;
            var done = !request.EnableScreenPreview ||
                       Try(nameof(HandleScreenPreviewControl), () => GetActiveDisplay()?.GetScreenPreviews((int)request.ThumbnailWidth, ScreenPreviewQuality)?.Count > 0);
            ClientPolicyInformation.IsScreenPreviewEnabled = request.EnableScreenPreview && done;
            await SendAsync(new ScreenPreviewControlResponse(request) { Status = done ? ResponseCode.ACCEPTED : ResponseCode.REJECTED }).SuppressContextFlow();
        }

        /// <summary>
        /// The desktop is set up for streaming (no animations, no window contents while dragging,
        /// no wallpaper), and a display size given is applied as the display's resolution; the
        /// desktop and resolution come back when streaming ends.
        /// </summary>
        private async Task HandleOptimizeStreaming(BearerMessage msg)
        {
            var request = (OptimizeStreamingRequest)msg;
            var done = displays.TryGetValue(request.DisplayId, out var display) && Try(nameof(HandleOptimizeStreaming), () =>
            {
                displayCapture.OptimizeDesktopForStreaming(true);
                if (request.DisplayWidth <= 0 || request.DisplayHeight <= 0)
                {
                    return true;
                }
                consoleInitiatedResolutionChange = true;
                consoleInitiatedResolutionChange = displayCapture.DisplaySettings.SetDisplayResolution(
                    new DisplayResolution { Width = (uint)request.DisplayWidth, Height = (uint)request.DisplayHeight }, display.Name, display.Id);
                return consoleInitiatedResolutionChange;
            });
            await SendAsync(new OptimizeStreamingResponse(request) { Status = done ? ResponseCode.ACCEPTED : ResponseCode.REJECTED }).SuppressContextFlow();
        }

        /// <summary>
        /// One desktop setting turned on or off; the wallpaper comes back as saved before streaming.
        /// </summary>
        private async Task HandleDisplaySettings(BearerMessage msg)
        {
            var request = (DisplaySettingsRequest)msg;
            var on = request.DisplaySetting.FeatureValue != 0;
            var done = Try(nameof(HandleDisplaySettings), () =>
            {
                switch (request.DisplaySetting.FeatureName)
                {
                    case DisplaySettingsFeatureName.SystemAnimation:
                        return displayCapture.SetWindowAnimations(on);
                    case DisplaySettingsFeatureName.WindowContent:
                        return displayCapture.SetShowWindowContentsWhileDragging(on);
                    case DisplaySettingsFeatureName.Wallpaper:
                        return displayCapture.SetDesktopWallpaper(on ? SessionInfoDataContainer.Local.GetDisplaySettings<SessionDisplaySettings>()?.WallpaperPath ?? displayCapture.WallPaperPath : string.Empty);
                    default:
                        return false;
                }
            });
            await SendAsync(new DisplaySettingsResponse(request) { Status = done ? ResponseCode.ACCEPTED : ResponseCode.REJECTED }).SuppressContextFlow();
        }

        private async Task HandleCurtainMode(BearerMessage msg)
        {
            var request = (CurtainModeRequest)msg;
            var done = Try(nameof(HandleCurtainMode), () => GetActiveDisplay()?.SetCurtainMode(request.CurtainMode, request.OverlayText) == true);
            await SendAsync(new CurtainModeResponse(request) { Response = done ? ResponseCode.ACCEPTED : ResponseCode.REJECTED }).SuppressContextFlow();
        }

        /// <summary>
        /// The device information extension is built from the environment; the capture gives the
        /// others.
        /// </summary>
        private async Task HandleDeviceExtension(BearerMessage msg)
        {
            var request = (DeviceExtensionRequest)msg;
            var extension = request.Extension;
            var response = new DeviceExtensionResponse(request)
            {
                CompressionAlgorithm = CompressionAlgorithm.GZIP,
                Extension = extension == DeviceExtensionEnum.DEVINFO ? DeviceExtensions.GetDeviceExtension(Environment) : displayCapture.GetDeviceExtension(extension)
            };
            await SendAsync(response).SuppressContextFlow();
        }

        private async Task HandleUninstallApplication(BearerMessage msg)
        {
            var request = (UninstallApplicationRequest)msg;
            var response = new UninstallApplicationResponse(request) { ResponseCode = displayCapture.RemovePackage(request.ApplicationName, out var error) };
            response.Message = error;
            await SendAsync(response).SuppressContextFlow();
        }

        /// <summary>
        /// Applications start only where the policy enables shortcuts.
        /// </summary>
        private async Task HandleExecuteApplication(BearerMessage msg)
        {
            var request = (ExecuteApplicationRequest)msg;
            var result = IsAppShortcutsFeatureEnabled() ? displayCapture.LaunchShortcuts(request.ApplicationName, request.ApplicationPath, request.Arguments) : ExecuteAppResponse.PermissionDenied;
            await SendAsync(new ExecuteApplicationResponse(request) { Response = result }).SuppressContextFlow();
        }

        private async Task HandleOpenApplication(BearerMessage msg)
        {
            var request = (OpenApplicationRequest)msg;
            var result = IsAppShortcutsFeatureEnabled() ? displayCapture.LaunchShortcuts(request.AppName, request.AppName, null) : ExecuteAppResponse.PermissionDenied;
            var response = new OpenApplicationResponse(request) { ErrorCode = result == ExecuteAppResponse.Success ? OpenApplicationResponse.ErrorCodes.OK : OpenApplicationResponse.ErrorCodes.Failed };
            response.Error = result == ExecuteAppResponse.Success ? null : result.ToString();
            await SendAsync(response).SuppressContextFlow();
        }

        /// <summary>
        /// A PNG of the display, once the user allowed snapshots; the display's stream then sends
        /// its next frame whole, as the capture took this one.
        /// </summary>
        private async Task HandleSnapshot(BearerMessage msg)
        {
            var request = (SnapshotRequest)msg;
            var response = new SnapshotResponse(request);
            if (IsSnapshotAllowed && displays.TryGetValue(request.DisplayId, out var display))
            {
                var options = new BitmapEncoderOptions { Encoding = ImageEncoding.Png, ScaleFactor = 1.0f };
                using (var frame = Frame.Create())
                {
                    if (display.GetFrame(options, frame, out _) == Result.Ok && !frame.IsEmpty &&
                        imaging.Encode(options, frame, new[] { new Segment { Bounds = new Rectangle(Point.Empty, frame.Size) } }, out var encoded) == Result.Ok)
                    {
                        response.Bitmap = encoded.First().EncodedBuffer;
                    }
                }
                GetScreenStreamer(request.DisplayId)?.SendFullFrame();
            }
            await SendAsync(response).SuppressContextFlow();
        }

        /// <summary>
        /// The technician's drawing goes to the agent's user interface, which draws it over the
        /// displays, where the policy enables the whiteboard.
        /// </summary>
        private void HandleWhiteBoard(BearerMessage msg)
        {
            if (!IsWhiteBoardFeatureEnabled())
            {
                return;
            }

            var info = new WhiteboardInfo { BoundsArr = GetAllDisplaysBounds() };
            WhiteBoardColor color = null;
            switch (msg)
            {
                case WhiteBoardPost post:
                    (info.displayId, info.coordinates, color, info.thickness, info.bStroke) = (post.DisplayId, post.Coordinates, post.WhiteBoardColor, post.Size.Data, post.LineType.Data == LineType.Solid);
                    info.command = post.Shape.Data == WhiteBoardShape.Circle ? WhiteboardInfo.WhiteBoardCommand.Ellipse
                        : post.Shape.Data == WhiteBoardShape.Rectange ? WhiteboardInfo.WhiteBoardCommand.Rectangle : WhiteboardInfo.WhiteBoardCommand.Line;
                    break;
                case WhiteBoardCirclePost circle:
                    (info.displayId, info.coordinates, color, info.thickness, info.bStroke) = (circle.DisplayId, circle.Coordinates, circle.WhiteBoardColor, circle.StrokeWidth.Data, (circle.FillType.Data & WhiteBoardCircleFillType.Stroke) != 0);
                    info.command = WhiteboardInfo.WhiteBoardCommand.Ellipse;
                    break;
                case WhiteBoardRectPost rect:
                    (info.displayId, info.coordinates, color, info.thickness, info.bStroke) = (rect.DisplayId, rect.Coordinates, rect.WhiteBoardColor, rect.StrokeWidth.Data, (rect.FillType.Data & WhiteBoardRectFillType.Stroke) != 0);
                    info.command = rect.Shape.Data == WhiteBoardRectShape.Point ? WhiteboardInfo.WhiteBoardCommand.Point
                        : rect.Shape.Data == WhiteBoardRectShape.Line ? WhiteboardInfo.WhiteBoardCommand.Line : WhiteboardInfo.WhiteBoardCommand.Rectangle;
                    break;
                case WhiteBoardFreeHandPost freeHand:
                    (info.displayId, info.coordinates, color, info.thickness) = (freeHand.DisplayId, freeHand.Coordinates, freeHand.WhiteBoardColor, freeHand.ShapeWidth.Data);
                    info.command = WhiteboardInfo.WhiteBoardCommand.FreeHand;
                    break;
                case WhiteBoardImagePost image:
                    (info.displayId, info.coordinates, color) = (image.DisplayId, image.Coordinates, image.WhiteBoardColor);
                    info.command = WhiteboardInfo.WhiteBoardCommand.Image;
                    break;
                case WhiteBoardDrawImagePost drawImage:
                    info.coordinates = drawImage.Coordinates;
                    info.command = WhiteboardInfo.WhiteBoardCommand.DrawImage;
                    break;
            }
            if (color != null)
            {
                info.color = Color.FromArgb(color.A.Data, color.R.Data, color.G.Data, color.B.Data);
            }
            WhiteBoardEvent.RaiseEvent(info);
        }

        /// <summary>
        /// The console's time comes back with the device's.
        /// </summary>
        private async Task HandlePing(BearerMessage msg)
        {
            var request = (PingRequest)msg;
            var response = new PingResponse(request);
            response.ServerTime.Data = request.ServerTime.Data;
            response.ClientTime.Data = DateTime.UtcNow;
            await SendAsync(response).SuppressContextFlow();
        }
    }
}
