/*
 * Exposes the native desktop-duplication and H.264 encoding library to managed code through the
 * IInteropService members. Most wrappers run their native export inside
 * desktopThreadHandler.EnsureDesktopContext. EnsureGpuPreference, InitWithParams and the two
 * encoding-support queries first call MediaFoundationHelper.InitializeMediaFoundation.
 * Uninitialize tears down the native side before calling ShutdownMediaFoundation, while
 * GetDisplayInfo and GetPrimaryDisplayInfo call their exports directly. Native status codes are
 * passed through as they are, except that a null buffer or a negative rate is rejected here with
 * DE_INVALID_ARG.
 */
using System;
using System.Runtime.InteropServices;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Interop;
using static VeltaLio.Windows.Utils.Interop.Kernel32;

namespace VeltaLio.Application.Agent.Services
{
    public class DxgiInteropService : InteropServiceBase, IInteropService
    {
        /// <summary>
        /// Relative path of the native library. DllImport loads it on the first call to any import
        /// below, so a missing library surfaces at that call rather than at construction.
        /// </summary>
        private const string REMOTE_LIB = "native/lib/windows/DesktopDuplication.dll";

        [DllImport(REMOTE_LIB, EntryPoint = "EnsureGpuPreference")]
        private static extern void EnsureGpuPreferenceFunc();

        [DllImport(REMOTE_LIB, EntryPoint = "InitWithParams")]
        private static extern Int32 InitWithParamsFunc(InitParams initParams);

        [DllImport(REMOTE_LIB, EntryPoint = "HasEncodingSupport")]
        private static extern bool HasEncodingSupportFunc();

        [DllImport(REMOTE_LIB, EntryPoint = "QueryH264HardEncodingSupport")]
        private static extern bool QueryH264HardEncodingSupportFunc(uint adapterId, uint outputId);

        [DllImport(REMOTE_LIB, EntryPoint = "QueryH264SoftEncodingSupport")]
        private static extern bool QueryH264SoftEncodingSupportFunc(uint adapterId, uint outputId);

        /// <summary>
        /// Only this import states Cdecl and ANSI marshalling; the other imports use the DllImport
        /// defaults.
        /// </summary>
        [DllImport(REMOTE_LIB, EntryPoint = "GetMultideviceInfo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern bool GetMultideviceInfoFunc(float scale, out IntPtr items, out int itemCount);

        [DllImport(REMOTE_LIB, EntryPoint = "GetDisplayInfo")]
        private static extern unsafe DeviceOutputDuplicationInfo* GetDisplayInfoFunc();

        [DllImport(REMOTE_LIB, EntryPoint = "GetPrimaryDisplayInfo")]
        private static extern unsafe DeviceOutputDuplicationInfo* GetPrimaryDisplayInfoFunc();

        [DllImport(REMOTE_LIB, EntryPoint = "DuplicateOutput")]
        private static extern unsafe int DuplicateOutputFunc(byte* buffer);

        [DllImport(REMOTE_LIB, EntryPoint = "DuplicateOutputAndEncode")]
        private static extern unsafe int DuplicateOutputAndEncodeFunc(byte* buffer, bool fullFrameRequired, out int encodedSize);

        [DllImport(REMOTE_LIB, EntryPoint = "GetDirtyRectangle")]
        private static extern unsafe int GetDirtyRectsFunc(out int itemCount, byte* frameBufferAddr, out Rectangles* RectList);

        [DllImport(REMOTE_LIB, EntryPoint = "GetCurrentFrameRate")]
        private static extern int GetCurrentFrameRateFunc();

        [DllImport(REMOTE_LIB, EntryPoint = "SetCurrentFrameRate")]
        private static extern int SetCurrentFrameRateFunc(int framerate);

        [DllImport(REMOTE_LIB, EntryPoint = "GetCurrentBitrate")]
        private static extern int GetCurrentBitrateFunc();

        [DllImport(REMOTE_LIB, EntryPoint = "SetCurrentBitrate")]
        private static extern int SetCurrentBitrateFunc(int bitrate);

        [DllImport(REMOTE_LIB, EntryPoint = "Uninitialize")]
        private static extern void UninitializeFunc();

        /// <summary>
        /// Instances can be created only inside this assembly; the class name is handed to the base
        /// class.
        /// </summary>
        internal DxgiInteropService() : base(nameof(DxgiInteropService)) { }

        public void EnsureGpuPreference()
        {
            desktopThreadHandler.EnsureDesktopContext(() =>
            {
                // Failures here are logged and swallowed, so a missing library or export does not
                // reach the caller. The other wrappers let exceptions propagate.
                try
                {
                    MediaFoundationHelper.InitializeMediaFoundation();
                    EnsureGpuPreferenceFunc();
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(DxgiInteropService), nameof(IInteropService.EnsureGpuPreference), ex);
                }
            });
        }

        public int InitWithParams(InitParams initParams)
        {
            int result = desktopThreadHandler.EnsureDesktopContext<int>(() =>
            {
                MediaFoundationHelper.InitializeMediaFoundation();
                return InitWithParamsFunc(initParams);
            });
            // Logged at warning level with every parameter and the native result, so each init
            // attempt is visible in the log whatever its outcome.
            Logger.LogWarning(nameof(DxgiInteropService), nameof(IInteropService.InitWithParams), $"adapterId: {initParams.AdapterId}, outputId: {initParams.OutputId}, frameRate: {initParams.FrameRate}, bitRateBps: {initParams.BitRateBps}, encodingProfile: {initParams.EncodingProfile}, bitrateType: {initParams.BitrateType}, enforcedEncoderType: {initParams.EnforcedEncoderType}, result: {result}");

            return result;
        }

        public bool QueryH264HardEncodingSupport(uint adapterId, uint outputId)
        {
            bool result =  desktopThreadHandler.EnsureDesktopContext<bool>(() =>
            {
                MediaFoundationHelper.InitializeMediaFoundation();
                return QueryH264HardEncodingSupportFunc(adapterId,outputId);
            });

            // The result is logged after the call returns; an exception from the native call skips
            // this line.
            Logger.LogWarning(nameof(DxgiInteropService), nameof(IInteropService.QueryH264HardEncodingSupport), $"adapterId: {adapterId}, outputId: {outputId}, result: {result}");
            
            return result;
        }

        public bool QueryH264SoftEncodingSupport(uint adapterId, uint outputId)
        {
            bool result = desktopThreadHandler.EnsureDesktopContext<bool>(() =>
            {
                MediaFoundationHelper.InitializeMediaFoundation();
                return QueryH264SoftEncodingSupportFunc(adapterId, outputId);
            });

            Logger.LogWarning(nameof(DxgiInteropService), nameof(IInteropService.QueryH264SoftEncodingSupport), $"adapterId: {adapterId}, outputId: {outputId}, result: {result}");
            
            return result;
        }

        public void Uninitialize()
        {
            Logger.LogWarning(nameof(DxgiInteropService), nameof(IInteropService.Uninitialize), $"Uninitialize called");
            // Order matters: the native side is uninitialized first and Media Foundation is shut
            // down after it, the reverse of the init wrappers.
            desktopThreadHandler.EnsureDesktopContext(() =>
            {
                UninitializeFunc();
                MediaFoundationHelper.ShutdownMediaFoundation();
            });
        }

        public bool GetMultideviceInfo(float scale, out IntPtr items, out int itemCount)
        {
            items = IntPtr.Zero;
            itemCount = 0;

            (bool Result, IntPtr Items, int ItemCount) result = desktopThreadHandler.EnsureDesktopContext<(bool, IntPtr, int)>(() =>
            {
                // A lambda cannot use the method's out parameters. The native outputs therefore
                // land in locals, come back as a tuple and are copied into items and itemCount
                // afterwards.
                bool succeeded = GetMultideviceInfoFunc(scale, out var items, out var itemCount);
                return (succeeded, items, itemCount);
            });

            bool found = result.Result;
            var foundItems = result.Items;
            var foundItemCount = result.ItemCount;

            items = foundItems;
            itemCount = foundItemCount;

            Logger.LogInformation(nameof(DxgiInteropService), nameof(IInteropService.GetMultideviceInfo), $"itemCount: {itemCount}, result: {found}");

            return found;
        }

        public unsafe DeviceOutputDuplicationInfo* GetDisplayInfo()
        {
            // Unlike most wrappers, this call runs directly on the calling thread, without
            // EnsureDesktopContext, and returns the native pointer unchanged.
            return GetDisplayInfoFunc();
        }

        public unsafe DeviceOutputDuplicationInfo* GetPrimaryDisplayInfo()
        {
            return GetPrimaryDisplayInfoFunc();
        }

        public unsafe int DuplicateOutput(IntPtr buffer, int bufferSize)
        {
            int result = desktopThreadHandler.EnsureDesktopContext<int>(() =>
            {
                // A null buffer never reaches native code; it is answered with DE_INVALID_ARG.
                if (buffer == IntPtr.Zero)
                {
                    return (int)DesktopDuplicationResult.DE_INVALID_ARG;
                }
                else
                {
                    return DuplicateOutputFunc((byte*)buffer);
                } 
            });
            return result;
        }

        public unsafe int DuplicateOutputAndEncode(byte* buffer, bool fullFrameRequired, out int encodedSize)
        {   
            (int FrameSize, int OutEncodedSize) result = desktopThreadHandler.EnsureDesktopContext<(int, int)>(() =>
            {
                // Uses the same tuple pattern as GetMultideviceInfo, because encodedSize is an out
                // parameter the lambda cannot assign. The native return value is handed back as
                // FrameSize.
                var result = DuplicateOutputAndEncodeFunc(buffer, fullFrameRequired, out var outEncodedSize);
                return (result, outEncodedSize);
            });

            encodedSize = result.OutEncodedSize;
            return result.FrameSize;
        }

        public int GetCurrentFrameRate()
        {
            return desktopThreadHandler.EnsureDesktopContext<int>(() => GetCurrentFrameRateFunc());
        }

        public int SetCurrentFrameRate(int frameRate)
        {
            // Negative rates are rejected before the native call; zero and positive values are
            // passed through unchanged.
            if (frameRate < 0)
            {
                return (int)DesktopDuplicationResult.DE_INVALID_ARG;
            }

            return desktopThreadHandler.EnsureDesktopContext<int>(() => SetCurrentFrameRateFunc(frameRate));
        }

        public int GetCurrentBitrate()
        {
            return desktopThreadHandler.EnsureDesktopContext<int>(() => GetCurrentBitrateFunc());
        }

        public int SetCurrentBitrate(int bitrate)
        {
            // Same guard as SetCurrentFrameRate: only negative values are refused locally.
            if (bitrate < 0)
            {
                return (int)DesktopDuplicationResult.DE_INVALID_ARG;
            }

            return desktopThreadHandler.EnsureDesktopContext<int>(() => SetCurrentBitrateFunc(bitrate));
        }
    }
}
