/*
 * Carries out file-manager requests on the device: listing drives and folders, creating, deleting
 * and renaming items, checking free space, and running session-based transfers. Each transfer is a
 * FileTransferSession stored by session id in the persisted AppLocalDataHelper state. A Start
 * method records the session, ProcessSegment serves or accepts one segment at a time, and Commit
 * finishes the transfer and then calls Cleanup, which deletes the temp file and removes the entry.
 * Local copies and zip compression run on background threads that report progress by sending
 * status posts through a FileManager. Compression threads are kept in an in-memory map so Abort
 * can stop them and CompressionResume can tell whether a session's worker still exists.
 */
namespace VeltaLio.Device.Tools.FileManager
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Threading;
  using Diagnostics;
  using Utils;
  using VeltaLio.Tools.FileManager.BearerMessages;
  using System.IO.Compression;
  using System.Linq;
  using VeltaLio.Application.Localization;
  using Diagnostics.Audit;
  using VeltaLio.Device.Sys.Security;
  using VeltaLio.Tools.Messages;

  public class FileManagerHelper
  {
    /// <summary>
    /// Receives the three out values of GetDiskFreeSapce inside CheckIfSizeAvailable; only
    /// FreeBytesAvailable is compared against the requested size.
    /// </summary>
    private struct DiskFreeSpace
    {
      public ulong FreeBytesAvailable;
      public ulong TotalBytes;
      public ulong TotalFreeBytes;
    }

    /// <summary>
    /// FileManager given to the constructor; used to send status posts, write audit logs and reach
    /// the file-system security hook, and checked for null before most of those uses.
    /// </summary>
    private FileManager fmManager;
    /// <summary>
    /// Transfer data in segments of this size.
    /// </summary>
    public const int SegmentSize = 65536; //64K

    /// <summary>
    /// Maps a compression session id to the background thread building its archive. Only the two
    /// compression starters add entries. Abort uses the map to stop a thread, and CompressionResume
    /// uses it to tell a live session from one whose worker is gone. Dictionary.Add throws on a
    /// session id that is already present.
    /// </summary>
    private Dictionary<string, Thread> m_threadMonitorDict = new Dictionary<string, Thread>();
    #region Lifecycle

    public FileManagerHelper(FileManager transportManager)
    {
      this.fmManager = transportManager;
    }

    #endregion

    #region FileManager operations

    #region GetSystemDrive
    /// <summary>
    /// Yields one SystemDrive per fixed or removable drive, lazily as the caller enumerates.
    /// UsedSize is total size minus the space available to the current user, so a per-user quota
    /// makes it larger than the bytes actually written.
    /// </summary>
    internal IEnumerable<SystemDrive> GetSystemDrive()
    {
      var driveInfos = DriveInfo.GetDrives().Where(b => b.DriveType == DriveType.Fixed || b.DriveType == DriveType.Removable);
      foreach (DriveInfo driveInfo in driveInfos)
      {
        SystemDrive systemDrives = null;

        // Reading the format or size of a drive that is not ready throws; that drive is logged and
        // skipped, and the enumeration goes on with the next one.
        try
        {
          systemDrives = new SystemDrive
          {
            DriveName = driveInfo.RootDirectory.FullName,
            FileSystem = driveInfo.DriveFormat,
            TotalSize = driveInfo.TotalSize,
            UsedSize = driveInfo.TotalSize - driveInfo.AvailableFreeSpace
          };
        }
        catch (Exception ex)
        {
          Logger.LogError("FileManagerHelper", "GetSystemDrive", ex);
        }

        if (systemDrives != null)
          yield return systemDrives;
      }
    }
    #endregion

    #region CopyLocal
    /// <summary>
    /// Creates a ReadWrite session whose temp file, created empty by Path.GetTempFileName, receives
    /// the copy, then starts the worker. The copy ends in the temp file; moving it to the
    /// destination is left to Commit, which handles ReadWrite sessions without a hash check.
    /// </summary>
    public void StartCopyLocal(string sessionId, string source, string destination, int segmentSize)
    {
      var ti = new FileTransferSession
      {
        SessionId = sessionId,
        DestinationFile = destination,
        SourceFile = source,
        SegmentSize = segmentSize,
        TempFile = Path.GetTempFileName(),
        Mode = TransferMode.ReadWrite,
        OperationId = FileManagerClassID.CopyCommandId
      };

      // The session must be stored before the thread starts, because __CopyLocal looks it up by id
      // as its first step.
      AppLocalDataHelper.Instance.State.FileTransferStates[sessionId] = ti;
      AppLocalDataHelper.Instance.SaveStateObject();

      // Start PUT thread
      var thread = new Thread(() => __CopyLocal(sessionId)) { IsBackground = true };
      // This thread is not added to m_threadMonitorDict, so Abort for a copy session skips the
      // thread stop and goes straight to the audit entry and Cleanup.
      thread.Start();
    }

    /// <summary>
    /// Copy files locally
    /// </summary>
    /// <param name="sessionId"></param>
    private async void __CopyLocal(string sessionId)
    {
      // Copies the source into the session's temp file one segment at a time, posting the new temp
      // length after each append. Trace with 64K segments and a 150,000-byte source: posts carry
      // 65536, 131072 and 150000. A read at 150000 then returns null, and a post with Offset -1
      // marks the end.
      FileTransferSession info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];

      try
      {
        // start reading
        long offset = 0;
        byte[] b = null;

        while (true)
        {

          // fetch state

          info = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];

          // The session is fetched again on each pass so that a Resume clearing IsSuspended takes
          // effect on the next iteration; a null entry ends the loop without a final post.
          if (info == null)
            break;

          // handle suspension here
          if (info.IsSuspended)
          {
            // While suspended, the loop polls every three seconds without reading and keeps its
            // offset, so copying continues where it stopped.
            Thread.Sleep(3000);
            continue;
          }

          // read a segment first


          b = Read(info.SourceFile, offset, info.SegmentSize);

          // Read returns null only when no bytes remain at the offset, so this branch is the
          // normal end of the copy.
          if (b == null)
          {
            var statusPost = new FileCopyStatusPost
            {
              SessionID = sessionId,
              Status = FileOperationStatus.ok,
              Offset = -1
            };

            if (fmManager == null)
              break;

            await fmManager.SendAsync(statusPost).SuppressContextFlow();

            // The success audit uses the FilesCopyStart event with the localized success text; at
            // this point the data still sits in the temp file until Commit moves it.
            fmManager.SaveFileManagerAuditLogs(FileManagerEvent.FilesCopyStart, "[" + info.SourceFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Copy_To") + " [" + info.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Success")); 
            break; // EOT
          }

          // write it locally
          offset = WriteSegment(sessionId, info.TempFile, b, offset, true);

          // we have to post a file segment message back.

          var msg = new FileCopyStatusPost
          {
            SessionID = sessionId,
            Status = FileOperationStatus.ok,
            Offset = offset
          };

          if (fmManager != null)
            await fmManager.SendAsync(msg).SuppressContextFlow();
        }
      }
      catch (Exception ex)
      {
        // Any read, write or send failure ends up here. The client receives internal_error with
        // the exception text, the failure is audited, and Cleanup deletes the temp file and drops
        // the session.
        var msg = new FileCopyStatusPost
        {
          SessionID = sessionId,
          Status = FileOperationStatus.internal_error,
          Message = ex.Message
        };

        if (fmManager != null)
        {
          await fmManager.SendAsync(msg).SuppressContextFlow();
          fmManager.SaveFileManagerAuditLogs(FileManagerEvent.FilesCopyStart, "[" + info?.SourceFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Copy_To") + " [" + info?.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Failed"));
        }

        Cleanup(sessionId);
        Logger.LogError("FileManagerHelper", "__CopyLocal", ex);

      }
    }

    #endregion

    #region PutFile

    /// <summary>
    /// Registers a Write session for an incoming file; no thread is started. Segments later arrive
    /// through ProcessSegment, which appends them to TempFile. Commit then checks the MD5 hash
    /// before moving TempFile to DestinationFile.
    /// </summary>
    internal void StartPutFile(string sessionId, string destination, int segmentSize, long size)
    {
      var ti = new FileTransferSession
      {
        SessionId = sessionId,
        DestinationFile = destination,
        SegmentSize = segmentSize,
        TempFile = Path.GetTempFileName(),
        Mode = TransferMode.Write,
        OperationId = FileManagerClassID.PutFileCommandId
      };

      AppLocalDataHelper.Instance.State.FileTransferStates[sessionId] = ti;
      AppLocalDataHelper.Instance.SaveStateObject();
    }

    #endregion PutFile

    #region Common helper functions

    /// <summary>
    /// Appends a segment and returns the file's new length, or -1 for a null segment. Both branches
    /// append at the end of the file and the offset argument only reaches Write's log line, so the
    /// order in which segments arrive decides the file's contents.
    /// </summary>
    private long WriteSegment(string sessionId, string fileName, byte[] segment, long offset, bool isLocalFile)
    {
      long res = -1;

      if (segment == null)
        return res;

      if (isLocalFile)
      {
        // first, try opening file and wait until we can
        // this will make sure that no one else is doing anything
        // to this file, and then we write

        FileStream fs = null;

        try
        {
          // Opened for append with ReadWrite sharing; the length after the write becomes the
          // offset of the next segment.
          fs = FileHandler.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
          fs.Write(segment, 0, segment.Length);
          res = fs.Length;
          fs.Close();
        }
        catch (Exception ex)
        {
          Logger.LogError("FileManagerHelper", "WriteSegment", ex);

          if (fs != null)
            fs.Close();

          // The stream is closed before rethrowing so the handle is released before callers such
          // as ProcessSegment run Cleanup and delete the temp file.
          throw;
        }
      }
      else
      {
        var len = Write(fileName, offset, segment);

        // Write returns the whole file length, so any non-empty file gives a positive result; -1
        // comes back only when nothing has been written at all.
        if (len > 0)
          res = len;
      }

      return res;
    }

    /// <summary>
    /// Reads up to size bytes starting at offset and returns them trimmed to the count actually
    /// read, or null once offset is at or past the end. Example: a 100,000-byte file read with size
    /// 65536 at offset 65536 yields 34464 bytes, copied into a new array of that length. Exceptions
    /// are logged and rethrown after the stream is closed.
    /// </summary>
    internal byte[] Read(string fileName, long offset, int size)
    {
      byte[] res = null;
      FileStream fileStream = null;

      try
      {
        Logger.LogInformation("FileManagerHelper", "Read", "File: " + fileName + ", Offset: " + offset + ", Size: " + size + " )");

        var bytes = new byte[size];

        fileStream = FileHandler.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        fileStream.Position = offset;

        int readCount = fileStream.Read(bytes, 0, size);

        fileStream.Close();

        if (readCount > 0)
        {
          var copy = bytes;

          if (readCount < size)
          {
            copy = new byte[readCount];
            Buffer.BlockCopy(bytes, 0, copy, 0, readCount);
          }

          res = copy;
        }
        else
          res = null;
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "Read", ex);

        if (fileStream != null)
          fileStream.Close();

        throw;
      }

      return res;
    }

    /// <summary>
    /// Appends segment to fileName and returns the resulting file length, or -1 for a null segment.
    /// The offset is only logged and is never used to position the stream.
    /// </summary>
    internal long Write(string fileName, long offset, byte[] segment)
    {
      long res = -1;

      if (segment == null)
        return res;

      FileStream fileStream = null;

      try
      {
        Logger.LogInformation("FileManagerHelper", "Write", "( File: " + fileName + ", Length: " + segment.Length + ", Offset: " + offset + " )");

        fileStream = FileHandler.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        fileStream.Write(segment, 0, segment.Length);
        res = fileStream.Length;
        fileStream.Close();
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "Write", ex);

        if (fileStream != null)
          fileStream.Close();

        throw;
      }

      return res;
    }

    /// <summary>
    /// Handles one segment request on a stored session. Read sessions read SourceFile at the
    /// requested offset and put the bytes, GZIP-compressed if requested, into res.Segment; past the
    /// end of the file res.Segment is left untouched and an error is logged. Write sessions
    /// decompress the incoming bytes, append them to TempFile and report the new length. Other
    /// modes do nothing.
    /// </summary>
    internal void ProcessSegment(FileSegmentResponse res, string sessionId, long offset, byte[] segment, CompressionAlgorithm compressionAlgorithm)
    {
      FileTransferSession ti = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
      // A missing session here is thrown to the caller, whereas Commit answers the same case with
      // file_not_found.
      if (ti == null)
        throw new Exception("File transfer details missing");

      if (ti.Mode == TransferMode.Read)
      {
        // read one segment
        try
        {
          var segmentData = Read(ti.SourceFile, offset, ti.SegmentSize);
          if (segmentData != null)
          {
            // Each segment is compressed on its own, so every segment is a separate GZIP payload.
            res.Segment = GetCompressed(compressionAlgorithm, segmentData);
          }
          else
            Logger.LogError("FileManagerHelper", "ProcessSegment", "segmentData NULL");
        }
        catch (Exception ex)
        {
          Logger.LogError("FileManagerHelper", "ProcessSegment", ex);
          throw;
        }
      }
      else
      {

        if (ti.Mode == TransferMode.Write)
        {
          try
          {
            //decompress if enabled
            segment = GetDecompressed(compressionAlgorithm, segment);
            // Decompression happens before the append, so TempFile and the returned offset both
            // count uncompressed bytes; the new length is copied into ti.Offset as well as into
            // the response.
            res.Offset = WriteSegment(sessionId, ti.TempFile, segment, ti.Offset, false);
            ti.Offset = res.Offset;
          }
          catch (Exception ex)
          {
            // A failed write ends the whole transfer: the temp file and session are removed before
            // the exception reaches the caller.
            Cleanup(sessionId);
            Logger.LogError("FileManagerHelper", "ProcessSegment", ex);
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Only GZIP changes the data; any other algorithm value passes the segment through unchanged.
    /// </summary>
    private byte[] GetCompressed(CompressionAlgorithm compressionAlgorithm, byte[] segment)
    {
      switch (compressionAlgorithm)
      {
        case CompressionAlgorithm.CompressionGZIP:
          {
            return FileHelper.GZipCompress(segment);
          }
        default:
          {
            return segment;
          }
      }
    }

    /// <summary>
    /// Inverse of GetCompressed: GZIP payloads are decompressed, and any other value returns the
    /// bytes as received.
    /// </summary>
    private byte[] GetDecompressed(CompressionAlgorithm compressionAlgorithm, byte[] segment)
    {
      switch (compressionAlgorithm)
      {
        case CompressionAlgorithm.CompressionGZIP:
          {
            return FileHelper.GZipDecompress(segment);
          }
        default:
          {
            return segment;
          }
      }
    }

    /// <summary>
    /// Finishes a transfer, fills res with the outcome and returns true on success. Read sessions
    /// get an MD5 of SourceFile computed with offset. Write sessions have TempFile checked against
    /// the sender's md5Hash before it is moved to DestinationFile. ReadWrite sessions are moved
    /// with no check, and any other mode gets invalid_session. The finally block runs Cleanup, so
    /// the session is removed whether or not the commit worked, and any leftover temp file is
    /// deleted.
    /// </summary>
    internal bool Commit(FileCopyCommitResponse res, string sessionId, long offset, byte[] md5Hash)
    {
      try
      {
        FileTransferSession ti = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
        // An unknown session is reported as file_not_found rather than invalid_session.
        if (ti == null)
        {
          res.CommandResponse = FileOperationStatus.file_not_found;
          return false;
        }

        if (ti.Mode == TransferMode.Read)
        {
          res.MD5Hash = FileHelper.GetFileMD5Hash(ti.SourceFile, offset);

          res.CommandResponse = FileOperationStatus.ok;

          fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.GetFileCommand, "[" + ti.SourceFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Upload") + " " + InternationalizationManager.Instance.GetPropertyValue("Success"));

          return true;
        }
        else
        {
          if (ti.Mode == TransferMode.Write)
          {
            // offset is the byte count reported by the sender. A hash mismatch yields no_page and
            // leaves the temp file for the Cleanup in finally to delete.
            bool OK = FileHelper.CheckFileIntegrity(ti.TempFile, offset, md5Hash);
            if (OK)
            {
              try
              {
                // After a successful move TempFile no longer exists, so the Cleanup in finally
                // only drops the session entry.
                FileHandler.MoveFile(ti.TempFile, ti.DestinationFile);
                // The destination path is passed to the FileSystemSecurity event hook, when that
                // hook is available, after the file lands.
                fmManager?.SysSecurity?.FileSystemSecurity?.Event(ti.DestinationFile, false);
                res.CommandResponse = FileOperationStatus.ok;
                fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.PutFileCommand, "[" + ti.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Download") + " " + InternationalizationManager.Instance.GetPropertyValue("Success"));
              }
              catch (UnauthorizedAccessException ex)
              {
                Logger.LogError("FileManager", "Commit", string.Format("File  {0} Send Failed. File Send {1}", ti.DestinationFile, ex));

                res.CommandResponse = FileOperationStatus.access_denied;
                res.Message = ex.Message;

                fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.PutFileCommand, "[" + ti.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Download") + " " + InternationalizationManager.Instance.GetPropertyValue("Failed"));

                return false;
              }
              catch (Exception ex)
              {
                Logger.LogError("FileManager", "Commit", ex);


                res.CommandResponse = FileOperationStatus.internal_error;
                res.Message = ex.Message;
                fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.PutFileCommand, "[" + ti.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Download") + " " + InternationalizationManager.Instance.GetPropertyValue("Failed"));

                return false;
              }
            }
            else
            {
              res.CommandResponse = FileOperationStatus.no_page;
              fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.PutFileCommand, "[" + ti.DestinationFile + " "+ InternationalizationManager.Instance.GetPropertyValue("Download")+" " + InternationalizationManager.Instance.GetPropertyValue("Failed"));
            }

            return OK;
          }
          else
          {
            if (ti.Mode == TransferMode.ReadWrite)
            {
              try
              {
                // Local copies were written in full by __CopyLocal, so no hash is compared before
                // the move.
                FileHandler.MoveFile(ti.TempFile, ti.DestinationFile);
                fmManager.SysSecurity?.FileSystemSecurity?.Event(ti.DestinationFile, false);
                res.CommandResponse = FileOperationStatus.ok;
              }
              catch (UnauthorizedAccessException ex)
              {
                Logger.LogError("FileManager", "Commit", ex);

                res.CommandResponse = FileOperationStatus.access_denied;

                res.Message = ex.Message;

                Logger.LogError("FileManager", "Commit", string.Format("File  {0} Send Failed. File Send {1}", ti.DestinationFile, ex));

                return false;
              }
              catch (Exception ex)
              {
                Logger.LogError("FileManager", "Commit", ex);

                res.CommandResponse = FileOperationStatus.internal_error;
                res.Message = ex.Message;

                return false;
              }

              return true;
            }
          }
        }
        // Reached only when the mode is none of Read, Write or ReadWrite; compression sessions,
        // which never set a mode here, end up in this branch.
        res.CommandResponse = FileOperationStatus.invalid_session;

        return false;
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "Commit", ex);

        res.CommandResponse = FileOperationStatus.internal_error;
        res.Message = ex.Message;

        return false;
      }
      finally
      {
        Cleanup(sessionId);
      }
    }

    /// <summary>
    /// Clears the suspension flag so a paused __CopyLocal loop carries on within its three-second
    /// poll. Returns the session, or null when the stored entry is null.
    /// </summary>
    internal FileTransferSession Resume(string sessionId)
    {
      var ti = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];

      if (ti != null)
        ti.IsSuspended = false;

      return ti;
    }

    /// <summary>
    /// Stops a session. A tracked compression thread is aborted and given up to five seconds to
    /// exit, the abort is audited according to the operation type, and Cleanup removes the temp
    /// file and the session. Compression sessions match none of the audit cases and get no audit
    /// entry.
    /// </summary>
    internal void Abort(string sessionId)
    {
      var ti = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];

      if (ti != null)
      {
        //Below code is to clean up file (upload and download) data and threads on AP initialization
        if (m_threadMonitorDict.ContainsKey(sessionId))
        {
          Logger.LogInformation("FileManagerHelper", "Abort", "Abort(wait 5secs max for thread exit) sessionId=" + sessionId);
          // Thread.Abort raises ThreadAbortException in the worker, whose catch block posts an
          // abort status and runs Cleanup itself before this method's own Cleanup call.
          m_threadMonitorDict[sessionId].Abort();
          m_threadMonitorDict[sessionId].Join(5000);
        }

        switch (ti.OperationId)
        {
          case FileManagerClassID.GetFileCommandId:
            fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.GetFileCommand, "[" + ti.SourceFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Upload") + " " + InternationalizationManager.Instance.GetPropertyValue("Aborted"));

            break;
          case FileManagerClassID.PutFileCommandId:
            fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.PutFileCommand, "[" + ti.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Download") + " " + InternationalizationManager.Instance.GetPropertyValue("Aborted"));

            break;
          case FileManagerClassID.CopyCommandId:
            fmManager?.SaveFileManagerAuditLogs(FileManagerEvent.FilesCopyStart, "[" + ti.SourceFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Copy_To") + " [" + ti.DestinationFile + "] " + InternationalizationManager.Instance.GetPropertyValue("Aborted"));
            break;
        }

        Cleanup(sessionId);
      }
    }

    /// <summary>
    /// Deletes the session's TempFile if present and removes the session from the persisted state.
    /// For compression sessions TempFile holds the requested archive name, so cleaning one up
    /// removes that file. Errors are logged and swallowed, so callers in catch and finally blocks
    /// are not interrupted.
    /// </summary>
    public void Cleanup(string sessionId)
    {
      try
      {
        FileTransferSession ti = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
        if (ti != null)
        {
          if (File.Exists(ti.TempFile))
            FileHandler.DeleteFile(ti.TempFile);


          AppLocalDataHelper.Instance.State.FileTransferStates.Remove(sessionId);
          AppLocalDataHelper.Instance.SaveStateObject();
        }
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "Cleanup", ex);
      }
    }

    /// <summary>
    /// Walks up from path to its root and returns it, or returns null if any step throws. Example
    /// on Windows with existing plain folders: C:\a\b recurses to C:\a and then to C:\, whose
    /// Parent is null, so C:\ is returned. The walk stops early in two cases: it returns the
    /// current full name when the attribute check below matches, and it returns a lone backslash
    /// when that is the parent's name.
    /// </summary>
    public string GetParent(string path)
    {
      try
      {
        var parentdir = new DirectoryInfo(path);

        if (parentdir.Parent == null)
        {
          return path;
        }

        // Enum.CompareTo compares numeric values, so this matches any attribute combination
        // numerically above Temporary, for example a directory that is also flagged as a reparse
        // point or as compressed.
        if (parentdir.Attributes.CompareTo(FileAttributes.Temporary) == 1)
        {
          return parentdir.FullName;
        }

        if (parentdir.Parent.Name == "\\")
        {
          return parentdir.Parent.Name;
        }

        return GetParent(parentdir.Parent.FullName);
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Returns false only when listing the directory is denied. A missing directory counts as
    /// accessible, and exceptions other than UnauthorizedAccessException propagate to the caller.
    /// </summary>
    public bool CheckAccess(string folderPath)
    {
      var status = false;
      try
      {
        var dirInfo = new DirectoryInfo(folderPath);
        if (dirInfo.Exists)
          dirInfo.EnumerateFileSystemInfos().Any();
        status = true;
      }
      catch (UnauthorizedAccessException ex)
      {
        status = false;
        Logger.LogError("FileManager", "CheckAccess", ex);
      }
      return status;
    }

    /// <summary>
    /// True only when the drive root found by GetParent reports at least fileSize bytes available
    /// to the current user. Example: with 4,096 bytes available, a 5,000-byte file gives false,
    /// while a file of exactly 4,096 bytes passes. A null root from GetParent yields false, and
    /// exceptions from GetDiskFreeSapce reach the caller.
    /// </summary>
    public bool CheckIfSizeAvailable(string directoryName, ulong fileSize)
    {
      string parentName = GetParent(directoryName);

      Logger.LogInformation("FileManagerHelper", "CheckIfSizeAvailable", "CheckIfSizeAvailable - Parent Drive Name :" + parentName + " File Size(bytes): " + fileSize);

      if (!string.IsNullOrEmpty(parentName))
      {
        var bytes = new DiskFreeSpace();

        if (!GetDiskFreeSapce(parentName, out bytes.FreeBytesAvailable, out bytes.TotalBytes, out bytes.TotalFreeBytes))
        {
          return false;
        }
        ulong availableSpace = bytes.FreeBytesAvailable;
        if (fileSize > availableSpace)
        {
          return false;
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Fills the three counters from DriveInfo for the drive named by parentName and returns
    /// whether any space is available to the current user. The root directory listing is discarded;
    /// its only effect is to throw here if the root cannot be read. Zero available bytes gives
    /// false even on a readable drive.
    /// </summary>
    public bool GetDiskFreeSapce(string parentName, out ulong FreeBytesAvailable, out ulong TotalBytes, out ulong TotalFreeBytes)
    {
      TotalBytes = 0;
      TotalFreeBytes = 0;
      FreeBytesAvailable = 0;

      DriveInfo dinfo = new DriveInfo(parentName);
      TotalFreeBytes = (ulong)dinfo.TotalFreeSpace;
      FreeBytesAvailable = (ulong)dinfo.AvailableFreeSpace;
      TotalBytes = (ulong)dinfo.TotalSize;
      DirectoryInfo rootDir = dinfo.RootDirectory;
      Directory.GetDirectories(rootDir.FullName);

      if (FreeBytesAvailable > 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Lists directories first, then files, in the order the file system returns them; directory
    /// entries carry no Size. Any path other than '/' loses everything up to and including its
    /// first '/'. For example, x/C:/data becomes C:/data, while C:\data contains no '/', so IndexOf
    /// gives -1 and the whole string is kept.
    /// </summary>
    internal List<_File> List(string path)
    {
      if (!string.Equals(path, "/"))
      {
        path = path.Substring(path.IndexOf('/') + 1);
      }

      var list = new List<_File>();

      // first, dump directories
      var directories = Directory.GetDirectories(path);

      foreach (string directory in directories)
      {
        var di = new DirectoryInfo(directory);

        var f = new _File
        {
          CreateTime = di.CreationTimeUtc,
          FileType = FileTypeEnum.Directory,
          LastModifiedTime = di.LastWriteTimeUtc,
          Name = di.Name // note: this doesn't have trailing slashes
        };

        list.Add(f);
      }

      // now, dump files
      var files = Directory.GetFiles(path);
      foreach (string file in files)
      {
        var fi = new FileInfo(file);

        var f = new _File
        {
          CreateTime = fi.CreationTimeUtc,
          Size = fi.Length,
          FileType = FileTypeEnum.File,
          LastModifiedTime = fi.LastWriteTimeUtc,
          Name = fi.Name // this is just the filename, no path
        };

        list.Add(f);
      }

      return list;
    }

    /// <summary>
    /// True when every name exists as the requested kind. The check stops at the first missing
    /// name, and an empty list counts as all present. A directory name checked with isDirectory
    /// false is reported missing.
    /// </summary>
    internal bool Exists(bool isDirectory, params string[] names)
    {
      if (isDirectory)
      {
        foreach (string directory in names)
        {
          if (!Directory.Exists(directory))
            return false;
        }
      }
      else
      {
        foreach (string file in names)
        {
          if (!File.Exists(file))
            return false;
        }
      }

      return true;
    }
    /// <summary>
    /// GZIP is the single algorithm advertised here; GetCompressed and GetDecompressed treat every
    /// other value as no compression.
    /// </summary>
    internal CompressionAlgorithm GetSupportedCompressionAlgorithm()
    {
      return CompressionAlgorithm.CompressionGZIP;
    }
    /// <summary>
    /// Registers a Read session. No temp file or thread is needed, because ProcessSegment reads
    /// SourceFile on demand and Commit returns its MD5.
    /// </summary>
    internal void StartGetFile(string sessionId, string source, int segmentSize)
    {
      var ti = new FileTransferSession
      {
        SessionId = sessionId,
        SourceFile = source,
        SegmentSize = segmentSize,
        Mode = TransferMode.Read,
        OperationId = FileManagerClassID.GetFileCommandId
      };

      AppLocalDataHelper.Instance.State.FileTransferStates[sessionId] = ti;
      AppLocalDataHelper.Instance.SaveStateObject();
    }

    /// <summary>
    /// Logs and throws FileNotFoundException for a missing file, so callers must check existence or
    /// catch; a directory path also counts as missing here.
    /// </summary>
    internal long GetSize(string name)
    {
      if (!File.Exists(name))
      {
        Logger.LogError("FileManagerHelper", "GetSize", "File " + name + " does not exist!");
        throw new FileNotFoundException(name);
      }

      return new FileInfo(name).Length;
    }

    /// <summary>
    /// Gets the directory size
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    public long GetDirectorySize(DirectoryInfo directory)
    {
      // Sums file lengths recursively through every nested subdirectory; a subdirectory that
      // cannot be listed throws out of the whole call.
      long totalSize = 0;

      foreach (var file in directory.GetFiles())
        totalSize += file.Length;

      foreach (var subDir in directory.GetDirectories())
        totalSize += GetDirectorySize(subDir);

      return totalSize;
    }

    /// <summary>
    /// Compress the local files/directories 
    /// </summary>
    /// <param name="compressionRequest"></param>
    /// <param name="totalCompressionFileSize"></param>
    /// <param name="listener"></param>
    public void StartLocalCompress(CompressionRequest compressionRequest, long totalCompressionFileSize, FileManager listener)
    {
      // Records a compression session whose TempFile is the requested archive name and whose state
      // is InProgress, persists it, then starts the worker and tracks its thread. The map entry is
      // added after Start, so for a session id that is already tracked, Add throws after the
      // worker has been started.
      Logger.LogInformation("FileManagerHelper", "StartLocalCompress", "StartLocalCompress SessionId=" + compressionRequest.SessionID);

      var fileTransferSession = new FileTransferSession
      {
        SessionId = compressionRequest.SessionID,
        TempFile = compressionRequest.DestinationFileName,
        State = TransferState.InProgress,
        OperationId = FileManagerClassID.CompressionCommandId
      };

      AppLocalDataHelper.Instance.State.FileTransferStates[compressionRequest.SessionID] = fileTransferSession;
      AppLocalDataHelper.Instance.SaveStateObject();

      var thread = new Thread(() => __LocalCompress(compressionRequest, totalCompressionFileSize, listener)) { IsBackground = true };

      thread.Start();

      m_threadMonitorDict.Add(compressionRequest.SessionID, thread);
    }

    /// <summary>
    /// Compress the Local file system
    /// </summary>
    /// <param name="compressionRequest"></param>
    /// <param name="totalCompressionFileSize"></param>
    /// <param name="listener"></param>
    private async void __LocalCompress(CompressionRequest compressionRequest, long totalCompressionFileSize, FileManager listener)
    {
      // Builds the whole zip in memory, writes it to the destination, then posts ok and marks the
      // session Completed so CompressionResume can repeat the ok post. Directories are added with
      // paths relative to the folder's parent, so C:\logs\app gives entries such as app/x.txt.
      // Plain files go to the archive root under their last path segment, so two files with the
      // same name from different folders create two entries with that name.
      var compressionPost = new CompressionPost();

      try
      {
        Logger.LogInformation("FileManagerHelper", "StartLocalCompress", "__LocalCompress SessionId=" + compressionRequest.SessionID);

        compressionPost.SessionID = compressionRequest.SessionID;
        compressionPost.TotalBytes = totalCompressionFileSize;

        using (var outStream = new MemoryStream())
        {
          // leaveOpen is true so the memory stream outlives the archive. The archive must be
          // disposed first so its central directory is written before the bytes are copied out.
          using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
          {
            foreach (_File filesAndFolders in compressionRequest.FilesAndFolderList)
            {
              string files = filesAndFolders.Name;
              byte[] fileToZipBytes = null;
              if (filesAndFolders.FileType == FileTypeEnum.Directory)
              {
                var folders = new DirectoryInfo(files);

                // parentName is the text before the folder's own name, for example C:\logs\ for
                // C:\logs\app; GetFiles strips it from every entry path.
                var parentName = files.Substring(0, filesAndFolders.Name.Length - folders.Name.Length);

                fileToZipBytes = GetFiles(archive, files, fileToZipBytes, folders, parentName);

              }
              else
              {
                fileToZipBytes = FileHandler.ReadFileContentAsBytes(files);

                // Splitting on both separator characters picks the last segment as the entry name,
                // whichever separator the request used.
                string[] arr = files.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
                string fileName = arr[arr.Length - 1];

                using (Stream zipStream = archive.CreateEntry(fileName.Replace('\\', '/')).Open())
                {
                  using (BinaryWriter writer = new BinaryWriter(zipStream))
                  {
                    writer.Write(fileToZipBytes);
                  }
                }
              }
            }
          }

          // Any '#' in the destination name becomes ':' before the file is created, and
          // FileMode.Create overwrites an existing archive.
          using (FileStream fs = new FileStream(compressionRequest.DestinationFileName.Replace('#', ':'), FileMode.Create))
          {
            outStream.Seek(0, SeekOrigin.Begin);
            outStream.CopyTo(fs);
            outStream.Dispose();
            fs.Dispose();
          }
        }

        Logger.LogInformation("FileManagerHelper", "StartLocalCompress", "LocalCompress complete sessionId= " + compressionPost.SessionID + " compressionPost.Log=" + compressionPost.Log);

        compressionPost.Status = CompressionOperationStatus.ok;
        await listener.SendAsync(compressionPost).SuppressContextFlow();

        var fileTransferSession = AppLocalDataHelper.Instance.State.FileTransferStates[compressionRequest.SessionID];

        // If the stored entry is null, for instance after an Abort already cleaned it up, there is
        // nothing left to mark.
        if (fileTransferSession == null)
          return;

        fileTransferSession.State = TransferState.Completed;

        Logger.LogInformation("FileManagerHelper", "StartLocalCompress", "LocalCompress POST MSG COMPLETE SENT DestinationFileName= " + compressionRequest.DestinationFileName);
      }
      catch (ThreadAbortException abortException)
      {
        // Reached when Abort calls Thread.Abort on this worker: the client gets an abort status,
        // and the session and its archive file are cleaned up.
        compressionPost.Status = CompressionOperationStatus.abort;
        await listener.SendAsync(compressionPost).SuppressContextFlow();
        Cleanup(compressionRequest.SessionID);
        Logger.LogVerbose("FileManagerHelper", "StartLocalCompress", (string)abortException.ExceptionState);
      }
      catch (OutOfMemoryException ex)
      {
        // Out-of-memory is reported as internal_error; every other failure is reported as abort.
        compressionPost.Status = CompressionOperationStatus.internal_error;
        await listener.SendAsync(compressionPost).SuppressContextFlow();

        Logger.LogError("FileManagerHelper", "StartLocalCompress", "OutOfMemory - second pass");
        Cleanup(compressionRequest.SessionID);

        Logger.LogError("FileManagerHelper", "StartLocalCompress", "OutOfMemory: " + ex?.ToString());
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "StartLocalCompress", "InternalError ex = " + ex?.ToString()); ;
        compressionPost.Status = CompressionOperationStatus.abort;
        await listener.SendAsync(compressionPost).SuppressContextFlow();
        Cleanup(compressionRequest.SessionID);
      }
    }

    /// <summary>
    /// Compress the local files/directories 
    /// </summary>
    /// <param name="compressionExRequest"></param>
    /// <param name="totalCompressionFileSize"></param>
    /// <param name="listener"></param>
    public void StartLocalCompressEx(CompressionExRequest compressionExRequest, long totalCompressionFileSize, FileManager listener)
    {
      // Same setup as StartLocalCompress for a CompressionExRequest, recorded under
      // CompressionExCommandId. The worker differs only in its request type and the log levels it
      // uses.
      Logger.LogInformation("FileManagerHelper", "StartLocalCompressEx", "StartLocalCompressEx SessionId=" + compressionExRequest.SessionID);

      var fileTransferSession = new FileTransferSession
      {
        SessionId = compressionExRequest.SessionID,
        TempFile = compressionExRequest.DestinationFileName,
        State = TransferState.InProgress,
        OperationId = FileManagerClassID.CompressionExCommandId
      };

      AppLocalDataHelper.Instance.State.FileTransferStates[compressionExRequest.SessionID] = fileTransferSession;
      AppLocalDataHelper.Instance.SaveStateObject();

      var thread = new Thread(() => __LocalCompressEx(compressionExRequest, totalCompressionFileSize, listener)) { IsBackground = true };

      thread.Start();

      m_threadMonitorDict.Add(compressionExRequest.SessionID, thread);
    }

    /// <summary>
    /// Compress the Local file system
    /// </summary>
    /// <param name="compressionExRequest"></param>
    /// <param name="totalCompressionFileSize"></param>
    /// <param name="listener"></param>
    private async void __LocalCompressEx(CompressionExRequest compressionExRequest, long totalCompressionFileSize, FileManager listener)
    {
      // Mirrors __LocalCompress step for step for a CompressionExRequest; any change to archive
      // layout or status reporting has to be made in both workers.
      var compressionPost = new CompressionPost();

      try
      {
        Logger.LogInformation("FileManagerHelper", "StartLocalCompress", "__LocalCompress SessionId=" + compressionExRequest.SessionID);

        compressionPost.SessionID = compressionExRequest.SessionID;
        compressionPost.TotalBytes = totalCompressionFileSize;

        using (var outStream = new MemoryStream())
        {
          using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
          {
            foreach (_File filesAndFolders in compressionExRequest.FilesAndFolderList)
            {
              string files = filesAndFolders.Name;
              byte[] fileToZipBytes = null;
              if (filesAndFolders.FileType == FileTypeEnum.Directory)
              {
                var folders = new DirectoryInfo(files);

                var parentName = files.Substring(0, filesAndFolders.Name.Length - folders.Name.Length);

                fileToZipBytes = GetFiles(archive, files, fileToZipBytes, folders, parentName);

              }
              else
              {
                fileToZipBytes = FileHandler.ReadFileContentAsBytes(files);

                string[] arr = files.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
                string fileName = arr[arr.Length - 1];

                using (Stream zipStream = archive.CreateEntry(fileName.Replace('\\', '/')).Open())
                {
                  using (BinaryWriter writer = new BinaryWriter(zipStream))
                  {
                    writer.Write(fileToZipBytes);
                  }
                }
              }
            }
          }

          using (FileStream fs = new FileStream(compressionExRequest.DestinationFileName.Replace('#', ':'), FileMode.Create))
          {
            outStream.Seek(0, SeekOrigin.Begin);
            outStream.CopyTo(fs);
            outStream.Dispose();
            fs.Dispose();
          }
        }
        // The completion line is logged at error level here, whereas __LocalCompress logs it at
        // information level.
        Logger.LogError("FileManagerHelper", "StartLocalCompress", "LocalCompress complete sessionId= " + compressionPost.SessionID + " compressionPost.Log=" + compressionPost.Log);

        compressionPost.Status = CompressionOperationStatus.ok;
        await listener.SendAsync(compressionPost).SuppressContextFlow();

        var fileTransferSession = AppLocalDataHelper.Instance.State.FileTransferStates[compressionExRequest.SessionID];

        if (fileTransferSession == null)
          return;

        fileTransferSession.State = TransferState.Completed;

        Logger.LogInformation("FileManagerHelper", "StartLocalCompress", "LocalCompress POST MSG COMPLETE SENT DestinationFileName= " + compressionExRequest.DestinationFileName);
      }
      catch (ThreadAbortException abortException)
      {
        compressionPost.Status = CompressionOperationStatus.abort;
        await listener.SendAsync(compressionPost).SuppressContextFlow();
        Cleanup(compressionExRequest.SessionID);
        Logger.LogError("FileManagerHelper", "StartLocalCompress", (string)abortException.ExceptionState);
      }
      catch (OutOfMemoryException ex)
      {
        compressionPost.Status = CompressionOperationStatus.internal_error;
        await listener.SendAsync(compressionPost).SuppressContextFlow();

        Logger.LogError("FileManagerHelper", "StartLocalCompress", "OutOfMemory - second pass");
        Cleanup(compressionExRequest.SessionID);
        Logger.LogError("FileManagerHelper", "StartLocalCompress", "OutOfMemory: " + ex?.ToString());
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "StartLocalCompress", "InternalError ex = " + ex?.ToString()); ;
        compressionPost.Status = CompressionOperationStatus.abort;
        await listener.SendAsync(compressionPost).SuppressContextFlow();
        Cleanup(compressionExRequest.SessionID);
      }
    }

    /// <summary>
    /// get the files
    /// </summary>
    /// <param name="zipArchive"></param>
    /// <param name="files"></param>
    /// <param name="fileToZipBytes"></param>
    /// <param name="folders"></param>
    /// <param name="parentName"></param>
    /// <returns></returns>
    private static byte[] GetFiles(ZipArchive zipArchive, string files, byte[] fileToZipBytes, DirectoryInfo folders, string parentName)
    {

      // Adds every file under folders to the archive, recursing into subdirectories with the same
      // parentName so all entry paths stay relative to the top folder's parent. A folder with no
      // files directly in it, with or without subfolders, gets a trailing-slash directory entry so
      // it still appears in the archive. Returns the bytes of the last file read, or the value
      // passed in when no file was read.
      var setFiles = folders.GetFiles();

      if (setFiles.Length != 0)
      {
        foreach (var file in setFiles)
        {
          fileToZipBytes = FileHandler.ReadFileContentAsBytes(file.FullName);

          string trimedFilePath = string.Empty;

          // For parents starting with '/', one character fewer is cut, so the entry keeps a
          // leading slash. For example, parentName /data/ with /data/logs/a.txt gives /logs/a.txt.
          if (parentName.StartsWith("/"))
          {
            if (parentName == "///")
            {
              trimedFilePath = file.FullName.Substring(1);
            }
            else
            {
              trimedFilePath = file.FullName.Substring(parentName.Length - 1);
            }
          }
          else
          {
            // Example: parentName C:\logs\ with C:\logs\app\x.txt gives app\x.txt, which is stored
            // as app/x.txt.
            trimedFilePath = file.FullName.Substring(parentName.Length);
          }

          using (Stream zipStream = zipArchive.CreateEntry(trimedFilePath.Replace('\\', '/')).Open())
          {
            using (BinaryWriter writer = new BinaryWriter(zipStream))
            {
              writer.Write(fileToZipBytes);
            }
          }
        }
      }
      else
      {
        if (!string.IsNullOrEmpty(folders.FullName))
        {
          string trimedFilePath = string.Empty;

          if (parentName.StartsWith("/"))
          {
            trimedFilePath = folders.FullName.Substring(parentName.Length - 1);
          }
          else
          {
            trimedFilePath = folders.FullName.Substring(parentName.Length);
          }
          // create directory info
          zipArchive.CreateEntry(trimedFilePath.Replace('\\', '/') + "/");

        }
      }

      // if exists, iteratively call Directory.GetFiles() for children directories and store
      // their contents in the table
      foreach (var subDirectory in new DirectoryInfo(files).GetDirectories())
      {
        // A subdirectory removed between listing and recursion is skipped instead of throwing.
        if (Directory.Exists(subDirectory.FullName))
        {
          GetFiles(zipArchive, subDirectory.FullName, fileToZipBytes, subDirectory, parentName);

        }
      }

      return fileToZipBytes;
    }

    #endregion

    #region FileExplorer

    /// <summary>
    /// Creates a folder through FileHandler, or an empty file with File.Create, which truncates an
    /// existing file to zero length. createStatus keeps invalid_session on success, so callers must
    /// read the return value first. IO and access errors map to access_denied, and anything else to
    /// internal_error.
    /// </summary>
    internal bool Create(string name, bool isDirectory, out FileOperationStatus createStatus)
    {
      createStatus = FileOperationStatus.invalid_session;

      var res = false;

      try
      {
        if (isDirectory)
        {
          // let file handler do it for us
          FileHandler.CreateFolder(name);

          Logger.LogInformation("FileManagerHelper", "Create", "Folder " + name + " created.");
        }
        else
        {
          // open a file and create it
          using (FileStream fileStream = File.Create(name))
          {
            fileStream.Close();
          }
        }

        res = true;
      }
      catch (UnauthorizedAccessException ex)
      {
        Logger.LogError("FileManager", "Create", ex);
        res = false;
        createStatus = FileOperationStatus.access_denied;
      }
      catch (System.IO.IOException ex)
      {
        Logger.LogError("FileManager", "Create", ex);
        res = false;
        createStatus = FileOperationStatus.access_denied;
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManager", "Create", ex);
        res = false;
        createStatus = FileOperationStatus.internal_error;
      }

      return res;
    }

    /// <summary>
    /// CompressionResume
    /// </summary>
    /// <param name="sessionId"></param>
    /// <param name="fileManager"></param>
    /// <returns></returns>
    public async System.Threading.Tasks.Task<FileTransferSession> CompressionResume(string sessionId, FileManager fileManager)
    {
      // Clears the suspension flag, then decides whether the session can still be followed. A
      // Completed session gets its ok post sent again and is returned. Otherwise the session
      // counts as resumable only if this process still tracks its worker thread. That tracker
      // lives in memory, so after a restart the lookup fails and null is returned; exceptions also
      // yield null.
      try
      {
        Logger.LogInformation("FileManagerHelper", "CompressionResume", "Operation Resume enter sessionId " + sessionId);
        FileTransferSession ti = AppLocalDataHelper.Instance.State.FileTransferStates[sessionId];
        if (ti != null)
          ti.IsSuspended = false;

        if (ti != null && ti.State == TransferState.Completed)
        {
          Logger.LogInformation("FileManagerHelper", "CompressionResume", "Operation Resume valid sessionId= " + ti.SessionId + " sending a completed post");
          var compressionPost = new CompressionPost();
          compressionPost.SessionID = sessionId;
          compressionPost.Status = CompressionOperationStatus.ok;

          await fileManager.SendAsync(compressionPost).SuppressContextFlow();

          return ti;
        }

        if (m_threadMonitorDict.ContainsKey(sessionId))
        {
          if (m_threadMonitorDict[sessionId] != null)
          {
            Logger.LogInformation("FileManagerHelper", "CompressionResume", "Operation Resume verify sessionId by accessing threadID=" + m_threadMonitorDict[sessionId].ManagedThreadId);
          }
          else
          {
            Logger.LogInformation("FileManagerHelper", "CompressionResume", "Operation Resume m_threadMonitorDict[sessionId] thread is null. SessionId " + sessionId);
            return null;
          }
        }
        else
        {
          Logger.LogInformation("FileManagerHelper", "CompressionResume", "Operation Resume m_threadMonitorDict doesn't contain(reboot?) sessionId " + sessionId);
          return null;
        }

        Logger.LogInformation("FileManagerHelper", "CompressionResume", "Operation Resume exit sessionId " + sessionId);

        return ti;
      }
      catch (Exception ex)
      {
        Logger.LogError("FileManagerHelper", "CompressionResume", ex);
        return null;
      }
    }

    /// <summary>
    /// delete the file
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="isDirectory"></param>
    /// <param name="deleteStatus"></param>
    /// <returns></returns>
    public static bool Delete(string filePath, bool isDirectory, out FileOperationStatus deleteStatus)
    {
      // Deletes a folder through FileHandler.DeleteFolder or a single file through
      // FileHandler.DeleteFile. As in Create, deleteStatus stays invalid_session on success and
      // only the return value signals success. IO and access errors map to access_denied, and
      // others to internal_error.
      var res = false;
      deleteStatus = FileOperationStatus.invalid_session;

      try
      {
        if (isDirectory)
        {
          FileHandler.DeleteFolder(filePath, true);
          Logger.LogInformation("FileManagerHelper", "Delete", "Folder " + filePath + " is deleted.Delete Folder");
        }
        else
        {
          FileHandler.DeleteFile(filePath);
          Logger.LogInformation("FileManagerHelper", "Delete", "File " + filePath + " is deleted.Delete File");
        }

        res = true;
      }
      catch (UnauthorizedAccessException ex)
      {
        Logger.LogError("FileManagerHelper", "Delete", ex);
        deleteStatus = FileOperationStatus.access_denied;
        res = false;
      }
      catch (System.IO.IOException ex)
      {
        deleteStatus = FileOperationStatus.access_denied;
        Logger.LogError("FileManagerHelper", "Delete", ex);
      }
      catch (Exception ex)
      {
        deleteStatus = FileOperationStatus.internal_error;
        Logger.LogError("FileManagerHelper", "Delete", ex);
        res = false;
      }

      return res;
    }

    /// <summary>
    /// rename the selected document
    /// </summary>
    /// <param name="name"></param>
    /// <param name="newName"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    public static bool Rename(string name, string newName, out FileOperationStatus status)
    {
      // Renames within the same folder: newName is joined to the directory part of name, so
      // C:\data\old.txt with new.txt becomes C:\data\new.txt. A rooted newName is returned
      // unchanged by Path.Combine and moves the item to that location. A missing source throws
      // FileNotFoundException, which the IOException branch reports as access_denied.
      status = FileOperationStatus.invalid_session;

      var res = false;

      try
      {
        var isDirectory = false;

        // it is either a file or a directory
        if (!File.Exists(name))
        {
          if (Directory.Exists(name))
          {
            isDirectory = true;
          }
          else
          {
            throw new FileNotFoundException(name);
          }
        }

        string[] arr = name.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
        var path = string.Empty;

        if (arr.Length != 0)
        {
          var fileName = arr[arr.Length - 1];

          // The directory part keeps its trailing separator because only the length of the last
          // segment is removed.
          path = name.Substring(0, name.Length - fileName.Length);
        }

        // if the original name has a path, then the new name should as well
        newName = Path.Combine(path, newName);

        if (isDirectory)
        {
          FileHandler.MoveFolder(name, newName);

          Logger.LogInformation("FileManagerHelper", "Rename", "Folder " + name + " is renamed to " + newName + ".");
        }
        else
        {
          FileHandler.MoveFile(name, newName);

          Logger.LogInformation("FileManagerHelper", "Rename", "File " + name + " is renamed to " + newName + ".");
        }

        res = true;
      }
      catch (UnauthorizedAccessException ex)
      {
        Logger.LogError("FileManagerHelper", "Rename", ex);
        status = FileOperationStatus.access_denied;
        res = false;
      }
      catch (System.IO.IOException ex)
      {
        res = false;
        status = FileOperationStatus.access_denied;
        Logger.LogError("FileManagerHelper", "Rename", ex);
      }
      catch (Exception ex)
      {
        res = false;
        status = FileOperationStatus.internal_error;
        Logger.LogError("FileManagerHelper", "Rename", ex);
      }

      return res;
    }
    #endregion

    #endregion
  }
}
