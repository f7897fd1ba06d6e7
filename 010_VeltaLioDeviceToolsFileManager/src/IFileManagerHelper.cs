using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;

namespace VeltaLio.Device.Tools.FileManager
{
    /// <summary>
    /// The file work behind the file manager tool: DirectFileManagerHelper does it with System.IO,
    /// IpcFileManagerHelper through the native helper library. FileManager picks one per tool and
    /// disposes it with the tool.
    /// </summary>
    public interface IFileManagerHelper : IDisposable
    {
        /// <summary>
        /// Bytes per segment of a transfer; sent to the server with each transfer it starts.
        /// </summary>
        int SegmentSize { get; }

        IEnumerable<SystemDrive> GetSystemDrive();

        List<_File> List(string path);

        /// <summary>
        /// True when every name exists as a directory (isDirectory) or as a file.
        /// </summary>
        bool Exists(bool isDirectory, params string[] names);

        bool Create(string name, bool isDirectory, out FileOperationStatus createStatus);

        bool Delete(string filePath, bool isDirectory, out FileOperationStatus deleteStatus);

        bool Rename(string name, string newName, out FileOperationStatus status);

        long GetSize(string name);

        long GetDirectorySize(DirectoryInfo directory);

        bool CheckIfSizeAvailable(string directoryName, ulong fileSize);

        bool CheckAccess(string folderPath);

        CompressionAlgorithm GetSupportedCompressionAlgorithm();

        void StartCopyLocal(string sessionId, string source, string destination, int segmentSize);

        void StartGetFile(string sessionId, string source, int segmentSize);

        void StartPutFile(string sessionId, string destination, int segmentSize, long size);

        /// <summary>
        /// Reads the next segment of a get session into the response, or writes the segment of a
        /// put session.
        /// </summary>
        void ProcessSegment(FileSegmentResponse res, string sessionId, long offset, byte[] segment, CompressionAlgorithm compressionAlgorithm);

        /// <summary>
        /// Ends a transfer session and fills the commit response.
        /// </summary>
        bool Commit(FileCopyCommitResponse res, string sessionId, long offset, byte[] md5Hash);

        /// <summary>
        /// The session to resume, or null for an unknown session.
        /// </summary>
        FileTransferSession Resume(string sessionId);

        void Abort(string sessionId);

        void StartLocalCompress(CompressionRequest compressionRequest, long totalCompressionFileSize, FileManager listener);

        void StartLocalCompressEx(CompressionExRequest compressionExRequest, long totalCompressionFileSize, FileManager listener);

        Task<FileTransferSession> CompressionResume(string sessionId, FileManager fileManager);
    }
}
