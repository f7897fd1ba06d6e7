using VeltaLio.Tools.FileManager.BearerMessages;

namespace VeltaLio.Device.Tools.FileManager
{
    /// <summary>
    /// Which way a transfer session moves data: Read sends a device file to the server, Write
    /// receives one into a temp file, ReadWrite copies on the device.
    /// </summary>
    public enum TransferMode
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
    }

    public enum TransferState
    {
        InProgress = 0,
        Completed = 1,
    }

    /// <summary>
    /// One file transfer or compression the server started, kept by session id until it is
    /// committed or aborted. Kept in the state file (StateObject) or sent by the native helper as
    /// JSON, with the enums as numbers.
    /// </summary>
    public class FileTransferSession
    {
        public string SessionId { get; set; }

        public string SourceFile { get; set; }

        public string DestinationFile { get; set; }

        /// <summary>
        /// Where a Write or ReadWrite session puts the data until commit moves it to DestinationFile.
        /// </summary>
        public string TempFile { get; set; }

        public int SegmentSize { get; set; }

        /// <summary>
        /// Bytes written so far; a resumed transfer goes on from here.
        /// </summary>
        public long Offset { get; set; }

        public TransferMode Mode { get; set; }

        public FileManagerClassID OperationId { get; set; }

        public bool IsSuspended { get; set; }

        public TransferState State { get; set; }
    }
}
