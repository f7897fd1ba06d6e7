using System.Net.Sockets;


namespace VeltaLio.Net
{
    /// <summary>
    /// Result values for different operations.
    /// </summary>
    public enum Result
    {
        Fatal = -3,
        Error = -2,
        Timeout = -1,
        Ok = 0,
    }

    /// <summary>
    /// Enumeration of the different channels that are available.
    /// </summary>
    public enum Channel
    {
        STcp = 0,
        UDS = 1,
        NamedPipe = 2,
    }

    public enum Frame
    {
        Null = 0,
        FrameA = 1,
        FrameB = 2,
        FrameZ = 3,
    }

}
