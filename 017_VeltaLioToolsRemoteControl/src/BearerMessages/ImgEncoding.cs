namespace VeltaLio.Tools.RemoteControl.BearerMessages
{
    /// <summary>
    /// Defines different types of img encoding.
    /// </summary>
    public enum ImgEncoding : byte
    {
        /// <summary>
        /// GIF is zero, so an unset field reads as GIF rather than as no encoding.
        /// </summary>
        GIF = 0,

        JPEG = 1,

        PNG = 2,

        RLE4 = 3,

        WEBP = 4,

        VP8 = 5,

        WEBRTC = 6,

        H264 = 7
    }
}
