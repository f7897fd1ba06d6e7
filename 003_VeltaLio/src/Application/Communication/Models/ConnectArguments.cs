namespace VeltaLio.Application.Communication.Models
{
    /// <summary>
    /// Data of "connect" and "device.connect".
    /// </summary>
    public class ConnectArguments
    {
        public int DeviceOwnership { get; set; }
        public string TraceSource { get; set; }
        public string TraceCorrelationId { get; set; }
    }

    /// <summary>
    /// Data of "ownershipinfo".
    /// </summary>
    public class OwnershipInfo
    {
        public int DeviceOwnership { get; set; }
    }

    /// <summary>
    /// Data of "connection.bind": the service the peer binds as ("PRESENTATION" or "EMM_SERVICE").
    /// </summary>
    public class Bind
    {
        public string Service { get; set; }
    }
}
