using System;
using System.Linq;
using System.Runtime.InteropServices;
using VeltaLio.Device.Tools;
using VeltaLio.Device.Tools.Encoders;
using VeltaLio.Diagnostics;
using VeltaLio.Windows.Utils.Interop;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Implements interop service using GDI API (Bitbalt, software encoder)
    /// </summary>
    public partial class GdiInteropService : InteropServiceBase, IInteropService
    {
        /// <summary>
        /// Stored only for reporting and for the adapter id in multi-device info. The GDI path
        /// captures by output index.
        /// </summary>
        uint currentAapterId;

        uint currentOutputId;

        int currentFrameRate;

        int currentBitrate;

        bool useGrayscale;

        IntPtr multiDeviceInfo = IntPtr.Zero;

        int multiDeviceInfoCount = 0;

        unsafe DeviceOutputDuplicationInfo* displayInfoPtr = null;

        unsafe DeviceOutputDuplicationInfo* primaryDisplayInfoPtr = null;

        internal GdiInteropService()
            : base("GdiInteropService")
        {
        }

        /// <summary>
        /// Holds the last captured raw image so an unchanged frame can be reported as -1. It starts
        /// empty, so the first successful capture always counts as new.
        /// </summary>
        byte[] lastImageHash = new byte[0];

        public int InitWithParams(InitParams initParams)
        {
            // Clears any previous state before the new parameters are stored. The method always
            // returns 0.
            Uninitialize();

            this.currentAapterId = initParams.AdapterId;
            this.currentOutputId = initParams.OutputId;
            this.currentFrameRate = (int)initParams.FrameRate;
            this.currentBitrate = (int)initParams.BitRateBps;
            this.useGrayscale = initParams.UseGrayscale;

            return 0;
        }

        public void EnsureGpuPreference()
        {
        }

        /// <summary>
        /// The GDI path offers no encoder, so both H.264 queries always report false.
        /// </summary>
        public bool QueryH264HardEncodingSupport(uint adapterId, uint outputId)
        {
            return false;
        }

        public bool QueryH264SoftEncodingSupport(uint adapterId, uint outputId)
        {
            return false;
        }

        /// <summary>
        /// The native block is built once and cached. Later calls return the same pointer and
        /// count, whatever scale is passed.
        /// </summary>
        public bool GetMultideviceInfo(float scale, out IntPtr items, out int itemCount)
        {
            items = IntPtr.Zero;
            itemCount = 0;

            // Cache hit. The caller must not free this memory, because it stays owned by this
            // instance.
            if (multiDeviceInfo != IntPtr.Zero)
            {
                items = multiDeviceInfo;
                itemCount = multiDeviceInfoCount;
                return true;
            }

            var screenInfo = GdiScreenCapture.GetAllScreenInfo();
            multiDeviceInfoCount = screenInfo.Count;

            // No screens found: reset the cache so the next call retries enumeration instead of
            // returning an empty block.
            if (multiDeviceInfoCount == 0)
            {
                this.multiDeviceInfo = items = IntPtr.Zero;
                this.multiDeviceInfoCount = itemCount = 0;
                return false;
            }

            // Now create the structure to send to the native side.
            int dxStructSize = Marshal.SizeOf(typeof(DeviceOutputDuplicationInfo));
            // One contiguous unmanaged block of count × struct size bytes. For example, 2 screens
            // × 100 bytes gives 200 bytes, with item i at offset i × 100.
            multiDeviceInfo = Marshal.AllocHGlobal(multiDeviceInfoCount * dxStructSize);

            try
            {
                for (int itr = 0; itr < multiDeviceInfoCount; itr++)
                {
                    // A screen counts as primary when its top-left corner is at 0,0.
                    byte isPrimary = (byte)(screenInfo[itr].Item1.Left == 0 && screenInfo[itr].Item1.Top == 0 ? 1 : 0);
                    DeviceOutputDuplicationInfo item = CreateDeviceOutputDuplicationInfo(screenInfo[itr], (int)currentAapterId, itr, isPrimary);

                    IntPtr ourItemPtr = new IntPtr(multiDeviceInfo.ToInt64() + (itr * dxStructSize));
                    // fDeleteOld is false because the block is freshly allocated and holds no
                    // prior structures to release.
                    Marshal.StructureToPtr(item, ourItemPtr, false);
                }

                items = multiDeviceInfo;
                itemCount = multiDeviceInfoCount;
                return true;
            }
            catch (Exception)
            {
                // On any failure the partly written block is freed and the cache reset, so no
                // stale pointer is handed out.
                Marshal.FreeHGlobal(multiDeviceInfo);
                multiDeviceInfo = IntPtr.Zero;
                multiDeviceInfoCount = 0;
                return false;
            }
        }

        private static DeviceOutputDuplicationInfo CreateDeviceOutputDuplicationInfo((GdiScreenCapture.Rect, string) screenInfo, int adapterId, int outputId, byte isPrimary)
        {
            // Setup name.
            byte[] name = new byte[32];
            // A null or empty name leaves all 32 bytes zero.
            byte[] deviceNameBytes = new byte[0];
            if (!string.IsNullOrEmpty(screenInfo.Item2))
            {
                deviceNameBytes = System.Text.Encoding.ASCII.GetBytes(screenInfo.Item2);
            }
            // Names are truncated to 32 ASCII bytes. A name of exactly 32 bytes or longer gets no
            // terminating zero.
            Array.Copy(deviceNameBytes, name, Math.Min(deviceNameBytes.Length, name.Length));

            // Now create the individual item and overwrite the pointed memory.
            var item = new DeviceOutputDuplicationInfo
            {
                AdapterId = adapterId,
                OutputId = outputId,
                __DeviceName0 = name[0],
                __DeviceName1 = name[1],
                __DeviceName2 = name[2],
                __DeviceName3 = name[3],
                __DeviceName4 = name[4],
                __DeviceName5 = name[5],
                __DeviceName6 = name[6],
                __DeviceName7 = name[7],
                __DeviceName8 = name[8],
                __DeviceName9 = name[9],
                __DeviceName10 = name[10],
                __DeviceName11 = name[11],
                __DeviceName12 = name[12],
                __DeviceName13 = name[13],
                __DeviceName14 = name[14],
                __DeviceName15 = name[15],
                __DeviceName16 = name[16],
                __DeviceName17 = name[17],
                __DeviceName18 = name[18],
                __DeviceName19 = name[19],
                __DeviceName20 = name[20],
                __DeviceName21 = name[21],
                __DeviceName22 = name[22],
                __DeviceName23 = name[23],
                __DeviceName24 = name[24],
                __DeviceName25 = name[25],
                __DeviceName26 = name[26],
                __DeviceName27 = name[27],
                __DeviceName28 = name[28],
                __DeviceName29 = name[29],
                __DeviceName30 = name[30],
                __DeviceName31 = name[31],
                width = screenInfo.Item1.Right - screenInfo.Item1.Left,
                height = screenInfo.Item1.Bottom - screenInfo.Item1.Top,
                DesktopCoordinates = new NativeRect
                {
                    Left = screenInfo.Item1.Left,
                    Top = screenInfo.Item1.Top,
                    Right = screenInfo.Item1.Right,
                    Bottom = screenInfo.Item1.Bottom
                },
                IsPrimary = isPrimary
            };
            return item;
        } // CreateDeviceOutputDuplicationInfo


        /// <summary>
        /// Frees the native blocks handed out by GetMultideviceInfo and the display info calls and
        /// forgets the last frame, so the next capture counts as new.
        /// </summary>
        public unsafe void Uninitialize()
        {
            if (multiDeviceInfo != IntPtr.Zero)
                Marshal.FreeHGlobal(multiDeviceInfo);
            multiDeviceInfo = IntPtr.Zero;
            multiDeviceInfoCount = 0;

            if (displayInfoPtr != null)
                Marshal.FreeHGlobal((IntPtr)displayInfoPtr);
            displayInfoPtr = null;

            if (primaryDisplayInfoPtr != null)
                Marshal.FreeHGlobal((IntPtr)primaryDisplayInfoPtr);
            primaryDisplayInfoPtr = null;

            lastImageHash = new byte[0];
        }

        /// <summary>
        /// Info of the screen whose top-left corner is at 0,0, the same rule GetMultideviceInfo
        /// uses; null when there is none. The block stays owned by this instance until Uninitialize.
        /// </summary>
        public unsafe DeviceOutputDuplicationInfo* GetPrimaryDisplayInfo()
        {
            if (primaryDisplayInfoPtr != null)
                return primaryDisplayInfoPtr;

            var screenInfo = GdiScreenCapture.GetAllScreenInfo();
            int index = screenInfo.FindIndex(s => s.Item1.Left == 0 && s.Item1.Top == 0);
            if (index < 0)
                return null;

            var item = CreateDeviceOutputDuplicationInfo(screenInfo[index], (int)currentAapterId, index, 1);
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DeviceOutputDuplicationInfo)));
            Marshal.StructureToPtr(item, ptr, false);
            primaryDisplayInfoPtr = (DeviceOutputDuplicationInfo*)ptr;
            return primaryDisplayInfoPtr;
        }

        public int DuplicateOutput(IntPtr buffer, int bufferSize)
        {
            // Capture runs on the desktop thread, because GDI needs the thread attached to the
            // input desktop.
            var (success, rawImage) =
                desktopThreadHandler.EnsureDesktopContext(()
                    => (GdiScreenCapture.CaptureScreen(
                        (int)currentOutputId,
                        buffer,
                        bufferSize,
                        useGrayscale,
                        out var rawImageMethod),
                        rawImageMethod));

            if (success)
            {
                // An unchanged frame returns -1, meaning no new frame. A changed frame replaces
                // the stored image.
                if (lastImageHash.SequenceEqual(rawImage))
                    return -1;
                else
                    lastImageHash = rawImage;
            }

            // Any capture failure is reported as -2, ACCESS_LOST.
            if (success == false)
                return -2 /* ACCESS_LOST */;
            return 0;
        }

        public unsafe int DuplicateOutputAndEncode(byte* buffer, bool fullFrameRequired, out int encodedSize)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The GDI path gives no dirty rectangles. Callers always receive -1 with a zero count and
        /// a null list.
        /// </summary>
        public unsafe int GetDirtyRects(out int itemCount, byte* frameBufferAddr, out Rectangles* RectList)
        {
            itemCount = 0;
            RectList = null;
            return -1;
        }

        public int GetCurrentFrameRate()
        {
            return this.currentFrameRate;
        }

        public int SetCurrentFrameRate(int frameRate)
        {
            this.currentFrameRate = frameRate;
            return 0;
        }

        public int GetCurrentBitrate()
        {
            return this.currentBitrate;
        }

        public int SetCurrentBitrate(int bitrate)
        {
            this.currentBitrate = bitrate;
            return 0;
        }
    }
}
