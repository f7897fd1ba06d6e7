using VeltaLio.Diagnostics.Audit;
using VeltaLio.Device.Sys;
using VeltaLio.Tools.FileManager;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;
using VeltaLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.IO.Compression;
using System.Threading.Tasks;
using VeltaLio.Diagnostics;
using VeltaLio.Application.Localization;
using VeltaLio.Serialization;


namespace VeltaLio.Device.Tools.FileManager
{
    public class DirectFileManagerHelper : IFileManagerHelper, IDisposable
    {
        #region constants
        private const string SourceName = "DirectFileManagerHelper";
        private const string StatusFailed = "Failed";
        private const string OperationDownload = "Download";
        public const int DefaultSegmentSize = 65536;
        #endregion
        #region locals

        private readonly FileManager fmManager;
        private readonly Dictionary<string, Thread> m_threadMonitorDict = new Dictionary<string, Thread>();

        /// <summary>
        /// Tracks active cancellation tokens per session for prompt cancellation on Abort/Dispose.
        /// Uses ConcurrentDictionary since Abort may be called from a different thread.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> m_cancellationTokens = new ConcurrentDictionary<string, CancellationTokenSource>();
        #endregion

        #region properties
        public int SegmentSize => DefaultSegmentSize;
        #endregion


        #region constructor
        public DirectFileManagerHelper(FileManager transportManager)
        {
            fmManager = transportManager;
        }
        #endregion

        #region file manager operations
        public IEnumerable<SystemDrive> GetSystemDrive()
        {

            var drives = DriveInfo.GetDrives().Where(b => b.DriveType == DriveType.Fixed || b.DriveType == DriveType.Removable);
            foreach (var drive in drives)
            {
                SystemDrive drive1 = null;
                try
                {
                    drive1 = new SystemDrive
                    {
                        DriveName = drive.RootDirectory.FullName,
                        FileSystem = drive.DriveFormat,
                        TotalSize = drive.TotalSize,
                        UsedSize = drive.TotalSize - drive.AvailableFreeSpace
                    };
                }
                catch (Exception ex)
                {
                    Logger.LogError(SourceName, nameof(GetSystemDrive), ex);
                }
                if (drive1 != null)
                {
                    yield return drive1;
                }

            }
        }

        private static string CreateTempFilePath()
        {
            return Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.tmp");
        }

        public void StartCopyLocal(string sessionId, string source, string destination, int segmentSize)
        {
            FileTransferSession data = new FileTransferSession
            {
                SessionId = sessionId,
                DestinationFile = destination,
                SourceFile = source,
                SegmentSize = segmentSize,
                TempFile = CreateTempFilePath(),
                Mode = TransferMode.ReadWrite,
                OperationId = FileManagerClassID.StartCopyLocal
            };


            AppLocalDataHelper.Instance.State.FileTransferStates[sessionId] = data;
            AppLocalDataHelper.Instance.SaveStateObject();

            // Create a cancellation token for prompt cancellation on Abort()
            var cts = new CancellationTokenSource();
            m_cancellationTokens[sessionId] = cts;

            var thread = new Thread(() => __CopyLocal(sessionId, cts.Token).GetAwaiter().GetResult());
            thread.IsBackground = true;
            thread.Start();

            m_threadMonitorDict[sessionId] = thread;
        }

        private async Task __CopyLocal(string sessionId, CancellationToken cancellationToken)
        {
            var info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];

            try
            {
                long offset = 0;
                while (!cancellationToken.IsCancellationRequested)
                {
                    info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
                    if (info == null) break;


                    if (info.IsSuspended)
                    {
                        await Task.Delay(3000, cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    var segment = Read(info.SourceFile, offset, info.SegmentSize);
                    if (segment != null && segment.Length > 0)
                    {
                        offset = WriteSegment(info.TempFile, segment, offset, isLocalFile: true);
                        await SendCopyProgressAsync(sessionId, offset).ConfigureAwait(false);
                        continue;
                    }

                    await SendCopyCompleteAsync(sessionId, info).ConfigureAwait(false);
                    break;
                }
            }
            catch (OperationCanceledException)
            {
                // Expected when Abort() cancels the operation - clean exit without error reporting
                Logger.LogInformation(SourceName, nameof(__CopyLocal), "Copy operation cancelled for sessionId=" + sessionId);
            }
            catch (Exception ex)
            {
                await HandleCopyLocalErrorAsync(sessionId, info, ex).ConfigureAwait(false);
            }
        }

        private async Task SendCopyCompleteAsync(string sessionId, FileTransferSession info)
        {
            var dataPost = new FileCopyStatusPost
            {
                SessionID = sessionId,
                Status = FileOperationStatus.Success,
                Offset = -1
            };

            if (fmManager != null)
            {
                await fmManager.SendAsync(dataPost).SuppressContextFlow();
                fmManager.SaveFileManagerAuditLogs(FileManagerEvent.CopyToLocation,
                    string.Format("[{0}] {1} [{2}] {3}", info.SourceFile,
                        InternationalizationManager.Instance.GetPropertyValue("Copy_To"),
                        info.DestinationFile,
                        InternationalizationManager.Instance.GetPropertyValue("Success")));
            }
        }

        private async Task SendCopyProgressAsync(string sessionId, long offset)
        {
            var dataPost = new FileCopyStatusPost
            {
                SessionID = sessionId,
                Status = FileOperationStatus.Success,
                Offset = offset
            };

            if (fmManager != null)
            {
                await fmManager.SendAsync(dataPost).SuppressContextFlow();
            }
        }

        private async Task HandleCopyLocalErrorAsync(string sessionId, FileTransferSession info, Exception ex)
        {
            var statusPost = new FileCopyStatusPost
            {
                SessionID = sessionId,
                Status = FileOperationStatus.InternalError,
                Message = ex.Message
            };

            if (fmManager != null)
            {
                await fmManager.SendAsync(statusPost).SuppressContextFlow();
                fmManager.SaveFileManagerAuditLogs(FileManagerEvent.CopyToLocation,
                    string.Format("[{0}] {1} [{2}] {3}", info?.SourceFile,
                        InternationalizationManager.Instance.GetPropertyValue("Copy_To"),
                        info?.DestinationFile,
                        InternationalizationManager.Instance.GetPropertyValue(StatusFailed)));
            }

            Cleanup(sessionId);
            Logger.LogError(SourceName, nameof(__CopyLocal), ex);
        }

        public void StartPutFile(string sessionId, string destination, int segmentSize, long size)
        {
            FileTransferSession data = new FileTransferSession
            {
                SessionId = sessionId,
                DestinationFile = destination,
                SegmentSize = segmentSize,
                TempFile = CreateTempFilePath(),
                Mode = TransferMode.Write,
                OperationId = FileManagerClassID.FilePut
            };


            AppLocalDataHelper.Instance.State.FileTransferStates[sessionId] = data;
            AppLocalDataHelper.Instance.SaveStateObject();
        }

        /// <summary>
        /// Appends a file segment to the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="offset">The offset - not used.</param>
        /// <param name="segment">The segment.</param>
        /// <param name="isLocalFile">if set to <c>true</c> [is local file].</param>
        /// <exception cref="System.Exception"></exception>
        /// <returns>offset</returns>
        private long WriteSegment(string fileName, byte[] segment, long offset, bool isLocalFile)
        {
            long length = -1;
            if (segment == null)
            {
                return length;
            }
            if (isLocalFile)
            {
                FileStream fs = null;
                try
                {
                    fs = FileHandler.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    fs.Write(segment, 0, segment.Length);
                    length = fs.Length;
                    fs.Close();
                }
                catch (Exception e)
                {
                    Logger.LogError(SourceName, nameof(WriteSegment), e);
                    fs?.Close();
                    throw;
                }
            }
            else
            {
                var len = Write(fileName, offset, segment);
                if (len > 0)
                {
                    length = len;
                }
            }
            return length;
        }

        /// <summary>
        /// Reads size bytes from the specified file at specified offset
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="size">The size.</param>
        /// <exception cref="System.Exception"></exception>
        /// <returns>bytes read</returns>
        public byte[] Read(string fileName, long offset, int size)
        {
            byte[] segmentData = null;
            FileStream fs = null;
            try
            {
                Logger.LogInformation(SourceName, nameof(Read), "File: " + fileName + ", Offset: " + offset + ", Size: " + size + " )");
                var segment = new byte[size];
                fs = FileHandler.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Position = offset;
                var offSet = fs.Read(segment, 0, size);
                fs.Close();
                if (offSet > 0)
                {
                    var segmentTemp = segment;
                    if (offSet < size)
                    {
                        segmentTemp = new byte[offSet];
                        Buffer.BlockCopy(segment, 0, segmentTemp, 0, offSet);
                    }
                    segmentData = segmentTemp;
                }
                else
                {
                    segmentData = null;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(SourceName, nameof(Read), e);
                fs?.Close();
                throw;
            }
            return segmentData;
        }

        /// <summary>
        /// Appends a file segment to the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="offset">The offset - not used.</param>
        /// <param name="segment">The segment.</param>
        /// <exception cref="System.Exception"></exception>
        public long Write(string fileName, long offset, byte[] segment)
        {
            long length = -1;
            if (segment == null)
            {
                return length;
            }
            FileStream fs = null;
            try
            {
                Logger.LogInformation(SourceName, nameof(Write), "( File: " + fileName + ", Length: " + segment.Length + ", Offset: " + offset + " )");
                fs = FileHandler.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                fs.Write(segment, 0, segment.Length);
                length = fs.Length;
                fs.Close();
            }
            catch (Exception ex)
            {
                Logger.LogError(SourceName, nameof(Write), ex);
                fs?.Close();
                throw;
            }
            return length;
        }

        public void ProcessSegment(FileSegmentResponse res, string sessionId, long offset, byte[] segment, CompressionAlgorithm compressionAlgorithm)
        {
            FileTransferSession sessionInfo = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
            if (sessionInfo == null)
            {
                throw new InvalidOperationException("File transfer details missing");
            }

            if (sessionInfo.Mode == TransferMode.Read)
            {
                try
                {
                    var segmentData = Read(sessionInfo.SourceFile, offset, sessionInfo.SegmentSize);
                    if (segmentData != null)
                    {
                        res.Segment = GetCompressed(compressionAlgorithm, segmentData);
                    }
                    else
                    {
                        Logger.LogError(SourceName, nameof(ProcessSegment), "segmentData NULL");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(SourceName, nameof(ProcessSegment), ex);
                    throw;
                }

            }
            else if (sessionInfo.Mode == TransferMode.Write)
            {
                try
                {
                    segment = GetDecompressed(compressionAlgorithm, segment);
                    res.Offset = WriteSegment(sessionInfo.TempFile, segment, sessionInfo.Offset, isLocalFile: false);
                    sessionInfo.Offset = res.Offset;
                }
                catch (Exception e)
                {
                    if (fmManager != null)
                    {
                        var dataPost = new FileCopyStatusPost();
                        dataPost.SessionID = sessionId;
                        dataPost.Status = FileOperationStatus.InternalError;
                        dataPost.Message = e.Message;
                        dataPost.Offset = -1;

                        fmManager.SendAsync(dataPost).SuppressContextFlow();
                    }
                    Cleanup(sessionId);
                    Logger.LogError(SourceName, nameof(ProcessSegment), e);
                    throw;
                }
            }

        }

        private static byte[] GetCompressed(CompressionAlgorithm compressionAlgorithm, byte[] segment)
        {
            if (compressionAlgorithm == CompressionAlgorithm.Gzip)
            {
                return FileHelper.GZipCompress(segment);
            }
            return segment;
        }

        private static byte[] GetDecompressed(CompressionAlgorithm compressionAlgorithm, byte[] segment)
        {
            if (compressionAlgorithm == CompressionAlgorithm.Gzip)
            {
                return FileHelper.GZipDecompress(segment);
            }
            return segment;
        }

        public bool Commit(FileCopyCommitResponse res, string sessionId, long offset, byte[] md5Hash)
        {
            try
            {
                FileTransferSession sessionInfo = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
                if (sessionInfo == null)
                {
                    res.CommandResponse = FileOperationStatus.Failed;
                    return false;
                }

                switch (sessionInfo.Mode)
                {
                    case TransferMode.Read:
                        return CommitReadMode(res, sessionInfo, offset);
                    case TransferMode.Write:
                        return CommitWriteMode(res, sessionInfo, offset, md5Hash);
                    case TransferMode.ReadWrite:
                        return CommitReadWriteMode(res, sessionInfo);
                    default:
                        return SetNoneResponse(res);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(SourceName, nameof(Commit), ex);
                res.CommandResponse = FileOperationStatus.InternalError;
                res.Message = ex.Message;
                return false;
            }
            finally
            {
                Cleanup(sessionId);
            }
        }

        private bool CommitReadMode(FileCopyCommitResponse res, FileTransferSession info, long offset)
        {
            res.MD5Hash = FileHelper.GetFileMD5Hash(info.SourceFile, offset);
            res.CommandResponse = FileOperationStatus.Success;
            fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.FileUploadSuccess,
                string.Format("[{0}] {1} {2}", info.SourceFile,
                    InternationalizationManager.Instance.GetPropertyValue("Upload"),
                    InternationalizationManager.Instance.GetPropertyValue("Success")));
            return true;
        }

        private bool CommitWriteMode(FileCopyCommitResponse res, FileTransferSession info, long offset, byte[] md5Hash)
        {
            if (!FileHelper.CheckFileIntegrity(info.TempFile, offset, md5Hash))
            {
                res.CommandResponse = FileOperationStatus.IntegrityCheckFailed;
                fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.FileDownloadError,
                    string.Format("[{0}] {1} {2}",
                        info.DestinationFile,
                        InternationalizationManager.Instance.GetPropertyValue(OperationDownload),
                        InternationalizationManager.Instance.GetPropertyValue(StatusFailed)));
                return false;
            }
            return TryMoveFileForCommit(res, info, FileManagerEvent.FileDownloadError);
        }

        private bool CommitReadWriteMode(FileCopyCommitResponse res, FileTransferSession info)
        {
            return TryMoveFileForCommit(res, info, null);
        }

        private bool TryMoveFileForCommit(FileCopyCommitResponse res, FileTransferSession info, FileManagerEvent? auditEvent)
        {
            try
            {
                FileHandler.MoveFile(info.TempFile, info.DestinationFile);
                fmManager?.SysSecurity?.FileSystemSecurity?.Event(info.DestinationFile, false);
                res.CommandResponse = FileOperationStatus.Success;
                if (auditEvent.HasValue)
                {
                    // Success goes under the put request's own event, as its initiated entry does.
                    fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.UploadFile,
                        string.Format("[{0}] {1} {2}", info.DestinationFile,
                            InternationalizationManager.Instance.GetPropertyValue(OperationDownload),
                            InternationalizationManager.Instance.GetPropertyValue("Success")));
                }
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                Logger.LogError("FileManager", "Commit", $"File {info.DestinationFile} Send Failed. File Send {e}");
                res.CommandResponse = FileOperationStatus.AccessDenied;
                res.Message = e.Message;
                if (auditEvent.HasValue)
                {
                    fmManager?.SaveFileManagerAuditLogs(auditEvent.Value,
                        string.Format("[{0}] {1} {2}", info.DestinationFile,
                            InternationalizationManager.Instance.GetPropertyValue(OperationDownload),
                            InternationalizationManager.Instance.GetPropertyValue(StatusFailed)));
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.LogError("FileManager", "Commit", e);
                res.CommandResponse = FileOperationStatus.InternalError;
                res.Message = e.Message;
                if (auditEvent.HasValue)
                {
                    fmManager?.SaveFileManagerAuditLogs(auditEvent.Value,
                        string.Format("[{0}] {1} {2}", info.DestinationFile,
                            InternationalizationManager.Instance.GetPropertyValue(OperationDownload),
                            InternationalizationManager.Instance.GetPropertyValue(StatusFailed)));
                }
                return false;
            }
        }

        private static bool SetNoneResponse(FileCopyCommitResponse res)
        {
            res.CommandResponse = FileOperationStatus.None;
            return false;
        }
        #endregion

        #region file transfer functions
        public FileTransferSession Resume(string sessionId)
        {
            var info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
            if (info != null)
            {
                info.IsSuspended = false;
            }

            return info;
        }

        public void Abort(string sessionId)
        {
            var info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
            if (info == null) return;

            // Stop the worker thread before deleting temp files

            // Cancel the operation via CancellationToken
            if (m_cancellationTokens.TryRemove(sessionId, out var cts))
            {
                Logger.LogInformation(SourceName, nameof(Abort), "Cancelling operation for sessionId=" + sessionId);
                cts.Cancel();
                cts.Dispose();
            }

            // Wait for the worker thread to exit
            if (m_threadMonitorDict.ContainsKey(sessionId))
            {
                Logger.LogInformation(SourceName, nameof(Abort), "Abort(wait 5secs max for thread exit) sessionId=" + sessionId);
                m_threadMonitorDict[sessionId].Join(5000);
                m_threadMonitorDict.Remove(sessionId);
            }

            switch (info.OperationId)
            {
                case FileManagerClassID.FileGet:
                    fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.FileDownloadError,
                        string.Format("[{0}] {1} {2}", info.SourceFile,
                            InternationalizationManager.Instance.GetPropertyValue("Upload"),
                            InternationalizationManager.Instance.GetPropertyValue("Aborted")));
                    break;
                case FileManagerClassID.FilePut:
                    fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.FileDownloadError,
                        string.Format("[{0}] {1} {2}", info.DestinationFile,
                            InternationalizationManager.Instance.GetPropertyValue(OperationDownload),
                            InternationalizationManager.Instance.GetPropertyValue("Aborted")));
                    break;
                case FileManagerClassID.StartCopyLocal:
                    fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.CopyToLocation,
                        string.Format("[{0}] {1} [{2}] {3}", info.SourceFile,
                            InternationalizationManager.Instance.GetPropertyValue("Copy_To"),
                            info.DestinationFile,
                            InternationalizationManager.Instance.GetPropertyValue("Aborted")));
                    break;
            }

            Cleanup(sessionId);
        }

        public void Cleanup(string sessionId)
        {
            try
            {
                FileTransferSession info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
                if (info != null)
                {
                    if (File.Exists(info.TempFile))
                        FileHandler.DeleteFile(info.TempFile);

                    AppLocalDataHelper.Instance.State.FileTransferStates.Remove(sessionId);
                    AppLocalDataHelper.Instance.SaveStateObject();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(SourceName, nameof(Cleanup), ex);
            }
        }
        #endregion

        #region file-system functions
        /// <summary>
        /// Gets the mount path of the file system that contains the file or directory specified.
        /// </summary>
        /// <param name="path">The name.</param>
        /// <returns>Mount path of the file system</returns>
        public string GetParent(string path)
        {
            try
            {
                var info = new DirectoryInfo(path);
                if (info.Parent is null)
                {
                    return path;
                }
                if (info.Attributes.CompareTo(FileAttributes.Temporary) == 1)
                {
                    return info.FullName;
                }
                if (info.Parent.Name == "\\")
                {
                    return info.Parent.Name;
                }

                return GetParent(info.Parent.FullName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks the access.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>bool.</returns>
        public bool CheckAccess(string folderPath)
        {
            bool isAccessible = false;
            try
            {
                DirectoryInfo sourceFolderInfo = new DirectoryInfo(folderPath);
                if (sourceFolderInfo.Exists)
                    sourceFolderInfo.EnumerateFileSystemInfos().Any();
                isAccessible = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                isAccessible = false;
                Logger.LogError("FileManager", "CheckAccess", ex);
            }
            return isAccessible;
        }

        public bool CheckIfSizeAvailable(string directoryName, ulong fileSize)
        {
            string parentName = GetParent(directoryName);
            Logger.LogInformation(SourceName, nameof(CheckIfSizeAvailable), "CheckIfSizeAvailable - Parent Drive Name :" + parentName + " File Size(bytes): " + fileSize);
            if (!string.IsNullOrEmpty(parentName))
            {
                if (!GetDiskFreeSpace(parentName, out var freeBytesAvailable, out var _, out var _))
                {
                    return false;
                }

                return fileSize <= freeBytesAvailable;
            }

            return false;
        }

        public bool GetDiskFreeSpace(string parentName, out ulong FreeBytesAvailable, out ulong TotalBytes, out ulong TotalFreeBytes)
        {
            TotalBytes = 0;
            TotalFreeBytes = 0;
            FreeBytesAvailable = 0;
            DriveInfo driveInfo = new DriveInfo(parentName);
            TotalFreeBytes = (ulong)driveInfo.TotalFreeSpace;
            FreeBytesAvailable = (ulong)driveInfo.AvailableFreeSpace;
            TotalBytes = (ulong)driveInfo.TotalSize;
            return FreeBytesAvailable != 0;
        }

        public List<_File> List(string path)
        {
            if (!string.Equals(path, "/"))
            {
                path = path.Substring(path.IndexOf('/') + 1);
            }

            List<_File> files = new List<_File>();

            foreach (string dirPath in Directory.GetDirectories(path))
            {
                DirectoryInfo folderPath = new DirectoryInfo(dirPath);
                _File dirInfo = new _File
                {
                    CreateTime = folderPath.CreationTimeUtc,
                    FileType = FileTypeEnum.Directory,
                    LastModifiedTime = folderPath.LastWriteTimeUtc,
                    Name = folderPath.Name
                };
                files.Add(dirInfo);
            }
            foreach (string filePath in Directory.GetFiles(path))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                _File info = new _File
                {
                    CreateTime = fileInfo.CreationTimeUtc,
                    Size = fileInfo.Length,
                    FileType = FileTypeEnum.File,
                    LastModifiedTime = fileInfo.LastWriteTimeUtc,
                    Name = fileInfo.Name
                };
                files.Add(info);
            }
            return files;
        }

        public bool Exists(bool isDirectory, params string[] names)
        {
            if (isDirectory)
            {
                foreach (string name in names)
                {
                    if (!Directory.Exists(name))
                    {
                        return false;
                    }
                }
            }
            else
            {
                foreach (string name in names)
                {
                    if (!File.Exists(name))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        public CompressionAlgorithm GetSupportedCompressionAlgorithm()
        {

            return CompressionAlgorithm.Gzip;
        }

        public void StartGetFile(string sessionId, string source, int segmentSize)
        {
            FileTransferSession data = new FileTransferSession
            {
                SessionId = sessionId,
                SourceFile = source,
                SegmentSize = segmentSize,
                Mode = TransferMode.Read,
                OperationId = FileManagerClassID.FileGet
            };


            AppLocalDataHelper.Instance.State.FileTransferStates[sessionId] = data;
            AppLocalDataHelper.Instance.SaveStateObject();
        }

        public long GetSize(string name)
        {
            if (!File.Exists(name))
            {
                Logger.LogError(SourceName, nameof(GetSize), "File " + name + " does not exist!");
                throw new FileNotFoundException(name);
            }

            return new FileInfo(name).Length;
        }

        public long GetDirectorySize(DirectoryInfo directory)
        {
            long directorySize = 0;
            var files = directory.GetFiles();
            foreach (FileInfo file in files)
            {
                directorySize += file.Length;
            }

            var folders = directory.GetDirectories();
            foreach (DirectoryInfo subDirectory in folders)
            {
                directorySize += GetDirectorySize(subDirectory);
            }

            return directorySize;
        }

        public void StartLocalCompress(CompressionRequest compressionRequest, long totalCompressionFileSize, FileManager listener)
        {
            Logger.LogInformation(SourceName, nameof(StartLocalCompress), "StartLocalCompress SessionId=" + compressionRequest.SessionID);

            FileTransferSession data = new FileTransferSession
            {
                SessionId = compressionRequest.SessionID,
                TempFile = compressionRequest.DestinationFileName,
                State = TransferState.InProgress,
                OperationId = FileManagerClassID.StartLocalCompress
            };


            AppLocalDataHelper.Instance.State.FileTransferStates[compressionRequest.SessionID] = data;
            AppLocalDataHelper.Instance.SaveStateObject();

            // Create a cancellation token for prompt cancellation on Abort()
            var cts = new CancellationTokenSource();
            m_cancellationTokens[compressionRequest.SessionID] = cts;

            var thread = new Thread(() => __LocalCompress(compressionRequest, totalCompressionFileSize, listener, cts.Token).GetAwaiter().GetResult());
            thread.IsBackground = true;
            thread.Start();
            m_threadMonitorDict[compressionRequest.SessionID] = thread;
        }

        private Task __LocalCompress(CompressionRequest compressionRequest, long totalCompressionFileSize, FileManager listener, CancellationToken cancellationToken)
        {
            return PerformCompressionAsync(compressionRequest.SessionID, compressionRequest.DestinationFileName, compressionRequest.FilesAndFolderList, totalCompressionFileSize, listener, cancellationToken);
        }

        public void StartLocalCompressEx(CompressionExRequest compressionExRequest, long totalCompressionFileSize, FileManager listener)
        {
            Logger.LogInformation(SourceName, nameof(StartLocalCompressEx), "StartLocalCompressEx SessionId=" + compressionExRequest.SessionID);

            FileTransferSession data = new FileTransferSession
            {
                SessionId = compressionExRequest.SessionID,
                TempFile = compressionExRequest.DestinationFileName,
                State = TransferState.InProgress,
                OperationId = FileManagerClassID.StartLocalCompressEx
            };

            AppLocalDataHelper.Instance.State.FileTransferStates[compressionExRequest.SessionID] = data;
            AppLocalDataHelper.Instance.SaveStateObject();

            var cts = new CancellationTokenSource();
            m_cancellationTokens[compressionExRequest.SessionID] = cts;

            var thread = new Thread(() => __LocalCompressEx(compressionExRequest, totalCompressionFileSize, listener, cts.Token).GetAwaiter().GetResult());
            thread.IsBackground = true;
            thread.Start();
            m_threadMonitorDict[compressionExRequest.SessionID] = thread;
        }

        private Task __LocalCompressEx(CompressionExRequest compressionExRequest, long totalCompressionFileSize,
                                        FileManager listener, CancellationToken cancellationToken)
        {
            return PerformCompressionAsync(compressionExRequest.SessionID, compressionExRequest.DestinationFileName,
                                           compressionExRequest.FilesAndFolderList, totalCompressionFileSize,
                                           listener, cancellationToken);
        }

        /// <summary>
        /// Unified compression implementation shared by StartLocalCompress and StartLocalCompressEx.
        /// Builds the archive in memory, then writes it to the destination file.
        /// </summary>
        private async Task PerformCompressionAsync(string sessionId, string destinationFileName,
                                                   List<_File> filesAndFolderList, long totalCompressionFileSize,
                                                   FileManager listener, CancellationToken cancellationToken)
        {
            var dataPost = new CompressionPost();
            try
            {
                Logger.LogInformation(SourceName, nameof(PerformCompressionAsync), "Compression SessionId=" + sessionId);

                dataPost.SessionID = sessionId;
                dataPost.TotalBytes = totalCompressionFileSize;

                using var zipMS = new MemoryStream();
                using (var zipOutputStream = new ZipArchive(zipMS, ZipArchiveMode.Create, leaveOpen: true))
                {
                    foreach (var fileFolder in filesAndFolderList)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        var name = fileFolder.Name;
                        if (fileFolder.FileType == FileTypeEnum.Directory)
                        {
                            DirectoryInfo di = new DirectoryInfo(name);
                            var parentFolderName = name.Substring(0, fileFolder.Name.Length - di.Name.Length);
                            GetFiles(zipOutputStream, name, di, parentFolderName);
                        }
                        else
                        {
                            var bytesToBeWritten = FileHandler.ReadFileContentAsBytes(name);
                            var words = name.Split(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                            var fileName = words[words.Length - 1];

                            using (var stream = zipOutputStream.CreateEntry(fileName.Replace('\\', '/')).Open())
                            using (var writer = new BinaryWriter(stream))
                            {
                                writer.Write(bytesToBeWritten);
                            }
                        }
                    }
                }

                // Write from memory to final destination
                cancellationToken.ThrowIfCancellationRequested();
                using (var finalZipFileStream = new FileStream(destinationFileName.Replace('#', ':'), FileMode.Create))
                {
                    zipMS.Seek(0, SeekOrigin.Begin);
                    await zipMS.CopyToAsync(finalZipFileStream, 81920, cancellationToken).ConfigureAwait(false);
                }

                Logger.LogInformation(SourceName, nameof(PerformCompressionAsync), "Compression complete sessionId=" + dataPost.SessionID);

                dataPost.Status = CompressionOperationStatus.CompressDataSuccess;
                await listener.SendAsync(dataPost).SuppressContextFlow();

                var sessionInfo = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
                if (sessionInfo == null) return;

                sessionInfo.State = TransferState.Completed;

                Logger.LogInformation(SourceName, nameof(PerformCompressionAsync), "Compression POST MSG COMPLETE SENT DestinationFileName=" + destinationFileName);
            }
            catch (OperationCanceledException)
            {
                // Expected when Abort() cancels the compression - send cancel status to manager
                dataPost.Status = CompressionOperationStatus.CompressDataCancelled;
                await listener.SendAsync(dataPost).SuppressContextFlow();
                Cleanup(sessionId);
                Logger.LogInformation(SourceName, nameof(PerformCompressionAsync), "Compression cancelled for sessionId=" + sessionId);
            }
            catch (OutOfMemoryException ex)
            {
                dataPost.Status = CompressionOperationStatus.CompressDataInternalError;
                await listener.SendAsync(dataPost).SuppressContextFlow();

                Logger.LogError(SourceName, nameof(PerformCompressionAsync), "OutOfMemory - second pass");
                Cleanup(sessionId);
                Logger.LogError(SourceName, nameof(PerformCompressionAsync), "OutOfMemory: " + ex?.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogError(SourceName, nameof(PerformCompressionAsync), "InternalError ex = " + ex?.ToString());

                dataPost.Status = CompressionOperationStatus.CompressDataInternalError;
                await listener.SendAsync(dataPost).SuppressContextFlow();
                Cleanup(sessionId);
            }
        }

        private static void GetFiles(ZipArchive zipArchive, string files, DirectoryInfo folders, string parentName)
        {
            var fileInFolders = folders.GetFiles();
            if (fileInFolders.Length > 0)
            {
#if DEBUG
                Logger.LogInformation(SourceName,nameof(GetFiles), "files =" + files + "  folders = " + folders.FullName + " count=" + fileInFolders.Length + " parent=" + parentName);
#endif
                foreach (var filePath in fileInFolders.Select(f => f.FullName))
                {
#if DEBUG
                    Logger.LogInformation(SourceName,nameof(GetFiles), "filePath =" + filePath);
#endif
                    var bytesToBeWritten = FileHandler.ReadFileContentAsBytes(filePath);
                    var entryPath = GetEntryPath(filePath, parentName);
                    using (var stream = zipArchive.CreateEntry(entryPath.Replace('\\', '/')).Open())
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(bytesToBeWritten);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(folders.FullName))
            {
                var entryPath = GetEntryPath(folders.FullName, parentName);
#if DEBUG
                Logger.LogInformation(SourceName,nameof(GetFiles), "Creating subfolder=" + entryPath);
#endif
                zipArchive.CreateEntry(entryPath.Replace('\\', '/') + "/");
            }

            // List folders in Sub Folders
            var subFolders = new DirectoryInfo(files).GetDirectories().Where(f => Directory.Exists(f.FullName));

            foreach (var subFolder in subFolders)
            {
                GetFiles(zipArchive, subFolder.FullName, subFolder, parentName);
            }
        }

        private static string GetEntryPath(string fullName, string parentName)
        {
            if (parentName.StartsWith("/"))
            {
                if (parentName != "///")
                {
                    return fullName.Substring(parentName.Length - 1);
                }
                return fullName.Substring(1);
            }
            return fullName.Substring((parentName.Length));
        }

        public bool Create(string name, bool isDirectory, out FileOperationStatus createStatus)
        {
            createStatus = FileOperationStatus.None;
            bool status;
            try
            {
                if (isDirectory)
                {
                    FileHandler.CreateFolder(name);
                    Logger.LogInformation(SourceName, nameof(Create), "Folder " + name + " created.");
                }
                else
                {
                    using var fs = File.Create(name);
                    fs.Close();
                }
                status = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.LogError("FileManager", "Create", ex);
                status = false;
                createStatus = FileOperationStatus.AccessDenied;
            }
            catch (IOException ex)
            {
                Logger.LogError("FileManager", "Create", ex);
                status = false;
                createStatus = FileOperationStatus.AccessDenied;
            }
            catch (Exception ex)
            {
                Logger.LogError("FileManager", "Create", ex);
                status = false;
                createStatus = FileOperationStatus.InternalError;
            }
            return status;
        }

        public async Task<FileTransferSession> CompressionResume(string sessionId, FileManager fileManager)
        {
            try
            {
                Logger.LogInformation(SourceName, nameof(CompressionResume), "Operation Resume enter sessionId " + sessionId);
                var info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
                if (info != null)
                {
                    info.IsSuspended = false;
                }
                if (info != null && info.State == TransferState.Completed)
                {
                    Logger.LogInformation(SourceName, nameof(CompressionResume), "Operation Resume valid sessionId= " + info.SessionId + " sending a completed post");
                    //this is a successful "resume" request - ie compression complete
                    var dataPost = new CompressionPost();
                    dataPost.SessionID = sessionId;
                    dataPost.Status = CompressionOperationStatus.CompressDataSuccess;
                    await fileManager.SendAsync(dataPost).SuppressContextFlow();
                    return info;
                }
                else if (m_threadMonitorDict.ContainsKey(sessionId))
                {
                    if (m_threadMonitorDict[sessionId] != null)
                    {
                        Logger.LogInformation(SourceName, nameof(CompressionResume), "Operation Resume verify sessionId by accessing threadID=" + m_threadMonitorDict[sessionId].ManagedThreadId);
                    }
                    else
                    {
                        Logger.LogInformation(SourceName, nameof(CompressionResume), "Operation Resume m_threadMonitorDict[sessionId] thread is null. SessionId " + sessionId);
                        return null;
                    }
                }
                else
                {
                    Logger.LogInformation(SourceName, nameof(CompressionResume), "Operation Resume m_threadMonitorDict doesn't contain(reboot?) sessionId " + sessionId);
                    return null;
                }
                Logger.LogInformation(SourceName, nameof(CompressionResume), "Operation Resume exit sessionId " + sessionId);
                return info;
            }
            catch (Exception ex)
            {
                Logger.LogError(SourceName, nameof(CompressionResume), ex);
                return null;
            }
        }

        public bool Delete(string filePath, bool isDirectory, out FileOperationStatus deleteStatus)
        {
            return DeleteStatic(filePath, isDirectory, out deleteStatus);
        }

        /// <summary>
        /// Shared delete logic used by the instance Delete.
        /// </summary>
        public static bool DeleteStatic(string filePath, bool isDirectory, out FileOperationStatus deleteStatus)
        {
            bool status = false;
            deleteStatus = FileOperationStatus.None;
            try
            {
                if (isDirectory)
                {
                    FileHandler.DeleteFolder(filePath, true);
                    Logger.LogInformation(SourceName, nameof(Delete), "Folder " + filePath + " is deleted.Delete Folder");
                }
                else
                {
                    FileHandler.DeleteFile(filePath);
                    Logger.LogInformation(SourceName, nameof(Delete), "File " + filePath + " is deleted.Delete File");
                }
                status = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.LogError(SourceName, nameof(Delete), ex);
                deleteStatus = FileOperationStatus.AccessDenied;
                status = false;
            }
            catch (IOException ex)
            {
                deleteStatus = FileOperationStatus.AccessDenied;
                Logger.LogError(SourceName, nameof(Delete), ex);
            }
            catch (Exception ex)
            {
                deleteStatus = FileOperationStatus.InternalError;
                Logger.LogError(SourceName, nameof(Delete), ex);
                status = false;
            }
            return status;
        }

        public bool Rename(string name, string newName, out FileOperationStatus status)
        {
            return RenameStatic(name, newName, out status);
        }

        /// <summary>
        /// Shared rename logic used by the instance Rename.
        /// </summary>
        public static bool RenameStatic(string name, string newName, out FileOperationStatus status)
        {
            status = FileOperationStatus.None;
            bool response;
            try
            {
                bool isFolder = false;
                if (!File.Exists(name))
                {
                    if (Directory.Exists(name))
                    {
                        isFolder = true;
                    }
                    else
                    {
                        throw new FileNotFoundException(name);
                    }
                }

                string[] words = name.Split(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                string path = string.Empty;
                if (words.Length > 0)
                {
                    string currentFileFolderExcludingPath = words[words.Length - 1];
                    path = name.Substring(0, name.Length - currentFileFolderExcludingPath.Length);
                }
                newName = Path.Combine(path, newName);

                if (isFolder)
                {
                    FileHandler.MoveFolder(name, newName);
                    Logger.LogInformation(SourceName, nameof(Rename), "Folder " + name + " is renamed to " + newName + ".");
                }
                else
                {
                    FileHandler.MoveFile(name, newName);
                    Logger.LogInformation(SourceName, nameof(Rename), "File " + name + " is renamed to " + newName + ".");
                }
                response = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.LogError(SourceName, nameof(Rename), ex);
                status = FileOperationStatus.AccessDenied;
                response = false;
            }
            catch (IOException ex)
            {
                response = false;
                status = FileOperationStatus.AccessDenied;
                Logger.LogError(SourceName, nameof(Rename), ex);
            }
            catch (Exception ex)
            {
                response = false;
                status = FileOperationStatus.InternalError;
                Logger.LogError(SourceName, nameof(Rename), ex);
            }
            return response;
        }
        #region IDisposable

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                CleanupThreads();
            }

            _disposed = true;
        }

        /// <summary>
        /// Cancels all active operations and joins all remaining threads.
        /// </summary>
        private void CleanupThreads()
        {
            // Cancel all active operations first
            foreach (var cts in m_cancellationTokens.Values.ToArray())
            {
                try
                {
                    cts.Cancel();
                    cts.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed, ignore
                }
            }
            m_cancellationTokens.Clear();

            // Join all remaining threads
            foreach (var thread in m_threadMonitorDict.Values.ToList())
            {
                TryJoinThread(thread);
            }
            m_threadMonitorDict.Clear();
        }

        private static void TryJoinThread(Thread thread)
        {
            if (thread == null || !thread.IsAlive)
                return;

            try
            {
                thread.Join(500); // Short wait - just enough for prompt cancellation
            }
            catch (ThreadStateException)
            {
                // Thread is in a state that doesn't allow join (unstarted or suspended)
            }
            catch (Exception ex)
            {
                Logger.LogError(SourceName, nameof(Dispose), ex);
            }
        }

        #endregion
    }
}
