using System;
using System.Collections.Generic;
using VeltaLio.Device.Tools;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Screen capture and encoding backend (DXGI or GDI) with the desktop helpers of
    /// InteropServiceBase; InteropServiceFactory.Service hands out the active one.
    /// </summary>
    public interface IInteropService : IInterop
    {
        DesktopThreadHandler DesktopThreadHandler { get; }

        int InitWithParams(InitParams initParams);

        bool QueryH264HardEncodingSupport(uint adapterId, uint outputId);

        bool QueryH264SoftEncodingSupport(uint adapterId, uint outputId);

        void Uninitialize();

        bool GetMultideviceInfo(float scale, out IntPtr items, out int itemCount);

        unsafe DeviceOutputDuplicationInfo* GetDisplayInfo();

        unsafe DeviceOutputDuplicationInfo* GetPrimaryDisplayInfo();

        int DuplicateOutput(IntPtr buffer, int bufferSize);

        unsafe int DuplicateOutputAndEncode(byte* buffer, bool fullFrameRequired, out int encodedSize);

        unsafe int GetDirtyRects(out int itemCount, byte* frameBufferAddr, out Rectangles* RectList);

        int GetCurrentFrameRate();

        int SetCurrentFrameRate(int frameRate);

        int GetCurrentBitrate();

        int SetCurrentBitrate(int bitrate);

        void StopDesktopHandler();

        bool PowerUpMonitor();

        bool StartPreventSleep();

        bool StopPreventSleep();

        List<ScreenPreview> GetScreenPreviews(int thumbnailWidth, long quality);
    }
}
