using System.Runtime.InteropServices;

namespace VeltaLio.Application.Agent.Services
{
    /// <summary>
    /// Rectangle in desktop coordinates as the DesktopDuplication library lays it out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// One dirty rectangle of a frame; GetDirtyRects hands back an array of them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rectangles
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// One output (display) of an adapter. The name is 32 inline ASCII bytes, so the struct stays
    /// blittable and can be read through a pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceOutputDuplicationInfo
    {
        public int AdapterId;
        public int OutputId;
        public int width;
        public int height;
        public byte __DeviceName0, __DeviceName1, __DeviceName2, __DeviceName3, __DeviceName4, __DeviceName5, __DeviceName6, __DeviceName7;
        public byte __DeviceName8, __DeviceName9, __DeviceName10, __DeviceName11, __DeviceName12, __DeviceName13, __DeviceName14, __DeviceName15;
        public byte __DeviceName16, __DeviceName17, __DeviceName18, __DeviceName19, __DeviceName20, __DeviceName21, __DeviceName22, __DeviceName23;
        public byte __DeviceName24, __DeviceName25, __DeviceName26, __DeviceName27, __DeviceName28, __DeviceName29, __DeviceName30, __DeviceName31;
        public NativeRect DesktopCoordinates;
        public byte IsPrimary;
    }

    /// <summary>
    /// Encoder set-up handed by value to InitWithParams.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InitParams
    {
        public uint AdapterId;
        public uint OutputId;
        public uint FrameRate;
        public uint BitRateBps;
        public EncoderProfile EncodingProfile;
        public BitrateType BitrateType;
        public EncoderType EnforcedEncoderType;
        public float Scale;
        [MarshalAs(UnmanagedType.U1)]
        public bool UseGrayscale;
    }

    /// <summary>
    /// Encoder profiles of the DesktopDuplication library (not the H.264 profiles of
    /// VeltaLio.Device.Tools).
    /// </summary>
    public enum EncoderProfile
    {
        Video = 0,
    }

    /// <summary>
    /// Rate control of the DesktopDuplication library's encoder.
    /// </summary>
    public enum BitrateType
    {
        CBR = 0,
    }

    public enum EncoderType
    {
        H264_Hardware = 0,
        H264_Software = 1,
    }

    /// <summary>
    /// Results the library returns besides S_OK (0) and "no new frame" (-1); DE_INVALID_ARG is the
    /// HRESULT E_INVALIDARG.
    /// </summary>
    public enum DesktopDuplicationResult
    {
        DE_INVALID_ARG = unchecked((int)0x80070057),
    }
}
