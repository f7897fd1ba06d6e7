using System;
using System.Security.Cryptography;
using System.Drawing;
using VeltaLio.Device.Tools;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Helper;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Holds the one active capture service. Starts with GDI until ProbeAvailableServices picks a
    /// path.
    /// </summary>
    public static class InteropServiceFactory
    {
        static IInteropService service = new GdiInteropService();

        static readonly object serviceLock = new object();

        /// <summary>
        /// Number of test frames encoded per output before DXGI is accepted.
        /// </summary>
        private const int EncodingProbeCount = 30;

        public static void ProbeAvailableServices()
        {
            // Holding the lock during the whole swap means Service never returns a torn-down
            // instance.
            lock (serviceLock)
            {
                // The old service is shut down and its desktop thread stopped before a replacement
                // is built. A probe failure still ends with a GDI service.
                if (service != null)
                {
                    service.Uninitialize();
                    service.StopDesktopHandler();
                    service = null;
                }

                if (ProbeDxgiInteropService())
                {
                    service = new DxgiInteropService();
                    Logger.LogWarning(nameof(InteropServiceFactory), "ProbeAvailableServices", "Using DXGI interop service!");
                }
                else
                {
                    service = new GdiInteropService();
                    Logger.LogWarning(nameof(InteropServiceFactory), "ProbeAvailableServices", "Using GDI interop service!");
                }
            }
        }

        private static unsafe bool ProbeDxgiInteropService()
        {
            // DXGI is used only when window exclusion from capture is supported. Otherwise GDI is
            // chosen without probing.
            if (!WindowsVersionCheck.IsWDAExcludeFromCaptureSupported())
            {
                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(ProbeDxgiInteropService), "WDA_EXCLUDE_FROM_CAPTURE not suuported therefore DXGI interop service cannot be used.");
                return false;
            }

            DxgiInteropService dxgiInteropService = null;

            try
            {
                dxgiInteropService = InitializeDxgiService();
                if (dxgiInteropService == null)
                {
                    return false;
                }

                // Zero outputs count as failure, because there is nothing to test.
                if (!dxgiInteropService.GetMultideviceInfo(1, out var itemsPtr, out var itemCount) || itemCount <= 0)
                {
                    Logger.LogError(nameof(ProbeDxgiInteropService), nameof(ProbeDxgiInteropService), $"GetMultideviceInfo FAILED. itemCount: {itemCount}");
                    return false;
                }

                var items = (DeviceOutputDuplicationInfo*)itemsPtr.ToPointer();

                // Every output must pass. One failing output rejects DXGI for all.
                return TestDevices(dxgiInteropService, items, itemCount);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ProbeDxgiInteropService), nameof(ProbeDxgiInteropService), $"ProbeDxgiInteropService FAILED: {ex.Message}");
                return false;
            }
            finally
            {
                // The probe instance only tests. Its desktop thread is stopped on every exit path,
                // and a fresh DxgiInteropService is created if the probe passes.
                dxgiInteropService?.StopDesktopHandler();
            }
        }

        private static DxgiInteropService InitializeDxgiService()
        {
            DxgiInteropService dxgiInteropService = null;
            try
            {
                dxgiInteropService = new DxgiInteropService();
                dxgiInteropService.EnsureGpuPreference();

                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(InitializeDxgiService), "DXGI Interop Service initialized successfully.");
                return dxgiInteropService;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ProbeDxgiInteropService), nameof(InitializeDxgiService), $"Initialization failed: {ex.Message}");
                dxgiInteropService?.StopDesktopHandler();
                return null;
            }
        }

        /// <param name="dxgiInteropService"></param>
        /// <param name="items"></param>
        /// <param name="itemCount"></param>
        /// <returns></returns>
        private static unsafe bool TestDevices(DxgiInteropService dxgiInteropService, DeviceOutputDuplicationInfo* items, int itemCount)
        {
            for (var i = 0; i < itemCount; i++)
            {
                var dInfo = items[i];
                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(TestDevices), $"Checking AdapterId:{dInfo.AdapterId}, OutputId: {dInfo.OutputId}");

                var hasH264Hardware = dxgiInteropService.QueryH264HardEncodingSupport((uint)dInfo.AdapterId, (uint)dInfo.OutputId);
                var hasH264Software = dxgiInteropService.QueryH264SoftEncodingSupport((uint)dInfo.AdapterId, (uint)dInfo.OutputId);
                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(TestDevices), $"AdapterId:{dInfo.AdapterId}, OutputId: {dInfo.OutputId}, hasH264Hardware: {hasH264Hardware}, hasH264Software: {hasH264Software}");

                // Hardware H.264 is preferred when present. Otherwise the test forces the software
                // encoder.
                if (!TestDeviceCapabilities(dxgiInteropService, dInfo, hasH264Hardware ? EncoderType.H264_Hardware : EncoderType.H264_Software))
                {
                    return false;
                }
            }
            return true;
        }

        /// <param name="dxgiInteropService"></param>
        /// <param name="dInfo"></param>
        /// <param name="encoderType"></param>
        /// <returns></returns>
        private static bool TestDeviceCapabilities(DxgiInteropService dxgiInteropService, DeviceOutputDuplicationInfo dInfo, EncoderType encoderType)
        {
            try
            {
                // Fixed test settings: 20 fps, 500,000 bps, CBR, unscaled, colour.
                var initParams = new InitParams
                {
                    AdapterId = (uint)dInfo.AdapterId,
                    OutputId = (uint)dInfo.OutputId,
                    FrameRate = 20,
                    BitRateBps = 500 * 1000,
                    EncodingProfile = EncoderProfile.Video,
                    BitrateType = BitrateType.CBR,
                    EnforcedEncoderType = encoderType,
                    Scale = 1,
                    UseGrayscale = false
                };

                var hr = dxgiInteropService.InitWithParams(initParams);
                if (hr != 0)
                {
                    Logger.LogError(nameof(ProbeDxgiInteropService), nameof(TestDeviceCapabilities), $"AdapterId:{dInfo.AdapterId}, OutputId:{dInfo.OutputId}, InitWithParams FAILED, hr=0x{hr:X}");
                    return false;
                }

                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(TestDeviceCapabilities), $"AdapterId:{dInfo.AdapterId}, OutputId:{dInfo.OutputId}, InitWithParams OK.");

                return RunEncodingTest(dxgiInteropService, dInfo);
            }
            finally
            {
                // Runs even when init fails, so every output is tested from a clean state.
                dxgiInteropService.Uninitialize();
            }
        }

        /// <param name="dxgiInteropService"></param>
        /// <param name="dInfo"></param>
        /// <returns></returns>
        private static bool RunEncodingTest(DxgiInteropService dxgiInteropService, DeviceOutputDuplicationInfo dInfo)
        {
            // BGRA uses 4 bytes per pixel, so 1920 × 1080 needs 8,294,400 bytes.
            var tmpBuffer = new byte[dInfo.width * dInfo.height * 4];

            // Encode 30 frames
            using (var frame = Frame.Create())
            {
                frame.SetBuffer(0, PixelFormat.Bgra8, new Size(dInfo.width, dInfo.height), tmpBuffer);
                var itr = 0;
                var encodedSize = 0;
                // The post-increment makes itr run from 1 to 30, so frames 5, 10, …, 30 force a
                // key frame, six in total.
                while (itr++ < EncodingProbeCount)
                {
                    frame.ForceKeyFrame = (itr % 5 == 0);
                    if (!EncodeFrame(dxgiInteropService, frame, ref encodedSize, dInfo))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <param name="dxgiInteropService"></param>
        /// <param name="frame"></param>
        /// <param name="encodedSize"></param>
        /// <param name="dInfo"></param>
        /// <returns></returns>
        private static unsafe bool EncodeFrame(DxgiInteropService dxgiInteropService, Frame frame, ref int encodedSize, DeviceOutputDuplicationInfo dInfo)
        {
            if (!frame.GetAddressOfBuffer(out IntPtr buffAddr))
            {
                Logger.LogError(nameof(ProbeDxgiInteropService), nameof(EncodeFrame), $"AdapterId:{dInfo.AdapterId}, OutputId: {dInfo.OutputId}, GetAddressOfBuffer FAILED");
                return false;
            }

            byte* buff = (byte*)buffAddr.ToPointer();

            var hr = dxgiInteropService.DuplicateOutputAndEncode(buff, frame.ForceKeyFrame, out encodedSize);
            // Both S_OK and "no new frame" count as success, since a static desktop may produce no
            // new frame during the probe.
            if ((hr == 0) || //S_OK
                (hr == -1)) //SDL_EXISTS, no new frames
            {
                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(EncodeFrame), $"AdapterId:{dInfo.AdapterId}, OutputId:{dInfo.OutputId}, encodedSize: {encodedSize}, fullFrameRequired: {frame.ForceKeyFrame} DuplicateOutputAndEncode OK");
            }
            else
            {
                Logger.LogError(nameof(ProbeDxgiInteropService), nameof(EncodeFrame), $"AdapterId:{dInfo.AdapterId}, OutputId:{dInfo.OutputId}, fullFrameRequired: {frame.ForceKeyFrame} DuplicateOutputAndEncode FAILED, HRESULT = 0x{hr:X}");
                return false;
            }

            return true;
        }

        /// <param name="dxgiInteropService"></param>
        /// <param name="dInfo"></param>
        /// <param name="bitrate"></param>
        private static void SetBitrate(DxgiInteropService dxgiInteropService, DeviceOutputDuplicationInfo dInfo, int bitrate)
        {
            var hr = dxgiInteropService.SetCurrentBitrate(bitrate);
            if (hr == 0)
            {
                Logger.LogWarning(nameof(ProbeDxgiInteropService), nameof(SetBitrate), $"AdapterId:{dInfo.AdapterId}, OutputId: {dInfo.OutputId}, bitrate: {bitrate}, SetCurrentBitrate OK");
            }
            else
            {
                Logger.LogError(nameof(ProbeDxgiInteropService), nameof(SetBitrate), $"AdapterId:{dInfo.AdapterId}, OutputId:{dInfo.OutputId}, bitrate: {bitrate}, SetCurrentBitrate FAILED, HRESULT = 0x{hr:X}");
            }
        }

        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static int GenerateSecureRandomNumber(int minValue, int maxValue)
        {
            if (minValue > maxValue)
                throw new ArgumentException("minValue must be less than or equal to maxValue");

            // Round the min and max values to the nearest 500
            minValue = (minValue / 500) * 500;
            maxValue = (maxValue / 500) * 500;

            // Number of 500-steps including both ends, computed in long so wide int ranges do not
            // overflow. For example, 1000 to 3000 gives 5.
            long range = ((long)maxValue - (long)minValue) / 500 + 1;

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                rng.GetBytes(randomBytes);
                long randomValue = BitConverter.ToUInt32(randomBytes, 0);

                // Modulo over a 32-bit value. The result is a multiple of 500 within the truncated
                // bounds.
                return (int)((randomValue % range) * 500 + minValue);
            }
        }

        public static IInteropService Service
        {
            get
            {
                lock (serviceLock)
                {
                    if (service == null)
                    {
                        // Can only happen if a probe is interrupted between teardown and
                        // assignment.
                        throw new InvalidOperationException("Service not initialized. Call ProbeAvailableServices first.");
                    }
                    return service;
                }
            }
        }
    }
}
