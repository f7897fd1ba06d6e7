using System;

namespace VeltaLio.Device.Tools.Encoders
{
    /// <summary>
    /// An encoder library could not be loaded or could not encode.
    /// </summary>
    public class EncoderException : Exception
    {
        public EncoderException(string message)
            : base(message)
        {
        }
    }
}
