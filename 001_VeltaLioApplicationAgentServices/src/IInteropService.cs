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
        int InitWithParams(InitParams initParams);

        bool QueryH264HardEncodingSupport(uint adapterId, uint outputId);

        bool QueryH264SoftEncodingSupport(uint adapterId, uint outputId);

        void Uninitialize();

        bool GetMultideviceInfo(float scale, out IntPtr items, out int itemCount);

        unsafe DeviceOutputDuplicationInfo* GetPrimaryDisplayInfo();

        int DuplicateOutput(IntPtr buffer, int bufferSize);

        int SetCurrentBitrate(int bitrate);

        void StopDesktopHandler();

        bool StartPreventSleep();

        bool StopPreventSleep();

        List<ScreenPreview> GetScreenPreviews(int thumbnailWidth, long quality);
    }
}
