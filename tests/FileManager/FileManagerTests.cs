using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using VeltaLio.Diagnostics.Audit;
using VeltaLio.Tools.FileManager.BearerMessages;
using VeltaLio.Tools.Messages;
using VeltaLio.Utils;
using Xunit;
using FileManagerTool = VeltaLio.Device.Tools.FileManager.FileManager;

namespace VeltaLio.Tests.FileManager
{
    /// <summary>
    /// The file manager tool as a session runs it: created by the tool factory it registers with,
    /// fed requests decoded by its own message processor, answering through the session. On Linux
    /// it works through the native helper library (the stand-in in stubs/native).
    /// </summary>
    public class FileManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "veltalio-fm-" + Path.GetRandomFileName());
        private readonly ToolSession session;

        public FileManagerTests()
        {
            FileManagerTool.Register(() => null);
            this.session = new ToolSession(32774);
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        private string PathOf(string name) => Path.Combine(this.dir, name);

        private static byte[] RandomBytes(int length)
        {
            var data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }

        [Fact]
        public void AnswersCapabilitiesDrivesAndHomePath()
        {
            var capability = this.session.Send<FeatureCapabilityResponse>(new FeatureCapabilityRequest()).capabilityList.Data;
            Assert.Contains("version=\"1.9\"", capability);
            Assert.Contains("<item>ZIP</item>", capability);

            var drives = this.session.Send<GetSystemDrivesResponse>(new GetSystemDrivesRequest());
            Assert.Equal(FileOperationStatus.Success, drives.CommandResponse);
            var root = Assert.Single(drives.Drives, d => d.DriveName == "/");
            Assert.True(root.TotalSize > 0);

            var home = this.session.Send<GetHomePathResponse>(new GetHomePathRequest());
            Assert.Equal(FileOperationStatus.Success, home.CommandResponse);
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), home.HomePath);
        }

        [Fact]
        public void ListsFoldersAndFiles()
        {
            Directory.CreateDirectory(PathOf("sub"));
            File.WriteAllBytes(PathOf("a.txt"), new byte[42]);

            var list = this.session.Send<ListResponse>(new ListRequest { FullPath = this.dir });

            Assert.Equal(FileOperationStatus.Success, list.CommandResponse);
            Assert.Equal(new[] { "a.txt", "sub" }, list.Files.Select(f => f.Name));
            Assert.Equal(FileTypeEnum.File, list.Files[0].FileType);
            Assert.Equal(42, list.Files[0].Size);
            Assert.Equal(FileTypeEnum.Folder, list.Files[1].FileType);
        }

        [Fact]
        public void CreatesRenamesAndDeletesAFolder()
        {
            var audit = new ConcurrentQueue<string>();
            Action<EventRecord> listener = r => { if (r.eventName.Contains("Folder")) audit.Enqueue(r.eventName); };
            EventLogger.EventRecordListener += listener;
            var folder = PathOf("new");
            Assert.Equal(FileOperationStatus.Success, this.session.Send<CreateResponse>(new CreateRequest { Name = folder, FileType = FileTypeEnum.Folder }).CommandResponse);
            Assert.True(Directory.Exists(folder));
            Assert.Equal(FileOperationStatus.FileAlreadyExists, this.session.Send<CreateResponse>(new CreateRequest { Name = folder, FileType = FileTypeEnum.Folder }).CommandResponse);

            Assert.Equal(FileOperationStatus.Success, this.session.Send<RenameResponse>(new RenameRequest { Name = folder, NewName = "renamed" }).CommandResponse);
            Assert.True(Directory.Exists(PathOf("renamed")));
            File.WriteAllText(Path.Combine(PathOf("renamed"), "inside.txt"), "x");

            Assert.Equal(FileOperationStatus.Success, this.session.Send<DeleteResponse>(new DeleteRequest { Name = PathOf("renamed"), FileType = FileTypeEnum.Folder }).CommandResponse);
            Assert.False(Directory.Exists(PathOf("renamed")));
            Assert.Equal(FileOperationStatus.FileNotFound, this.session.Send<RenameResponse>(new RenameRequest { Name = folder, NewName = "again" }).CommandResponse);

            EventLogger.EventRecordListener -= listener;
            Assert.Equal(new[] { "CreateFolder", "CreateFolder", "CreateFolder", "CreateFolderFail", "RenameFolder", "RenameFolder", "DeleteFolder", "DeleteFolder" }, audit);
        }

        [Fact]
        public void DownloadsAFileInGzipSegmentsWithItsMd5()
        {
            var data = RandomBytes(150000);
            File.WriteAllBytes(PathOf("big.bin"), data);

            var get = this.session.Send<GetFileResponse>(new GetFileRequest { SourceFile = PathOf("big.bin"), SessionID = "get" });
            Assert.Equal(FileOperationStatus.Success, get.CommandResponse);
            Assert.Equal(data.Length, get.FileSize);
            Assert.Equal(CompressionAlgorithm.GZip, get.CompressionAlgorithm);

            var received = new MemoryStream();
            while (received.Length < get.FileSize)
            {
                var segment = this.session.Send<FileSegmentResponse>(new FileSegmentRequest { SessionID = "get", Offset = received.Length, CompressionAlgorithm = get.CompressionAlgorithm });
                Assert.Equal(FileOperationStatus.Success, segment.CommandResponse);
                var plain = FileHelper.GZipDecompress(segment.Segment);
                Assert.InRange(plain.Length, 1, get.SegmentSize);
                received.Write(plain, 0, plain.Length);
            }

            var commit = this.session.Send<FileCopyCommitResponse>(new FileCopyCommitRequest { SessionID = "get", Offset = received.Length, MD5Hash = new byte[0] });
            Assert.Equal(FileOperationStatus.Success, commit.CommandResponse);
            Assert.Equal(data, received.ToArray());
            Assert.Equal(MD5.Create().ComputeHash(data), commit.MD5Hash);
        }

        private PutFileResponse Upload(string sessionId, string destination, byte[] data)
        {
            var put = this.session.Send<PutFileResponse>(new PutFileRequest { RemoteFileName = destination, FileSize = data.Length, SessionID = sessionId });
            if (put.CommandResponse == FileOperationStatus.Success)
            {
                for (int offset = 0; offset < data.Length; offset += put.SegmentSize)
                {
                    var chunk = data.Skip(offset).Take(put.SegmentSize).ToArray();
                    var segment = this.session.Send<FileSegmentResponse>(new FileSegmentRequest { SessionID = sessionId, Offset = offset, Segment = FileHelper.GZipCompress(chunk), CompressionAlgorithm = CompressionAlgorithm.GZip });
                    Assert.Equal(FileOperationStatus.Success, segment.CommandResponse);
                    Assert.Equal(offset + chunk.Length, segment.Offset);
                }
            }

            return put;
        }

        [Fact]
        public void UploadsAFileAndCommitsItWhenTheMd5Matches()
        {
            var data = RandomBytes(100000);
            var destination = PathOf("up.bin");
            Assert.Equal(FileOperationStatus.Success, Upload("put", destination, data).CommandResponse);
            Assert.False(File.Exists(destination));

            var commit = this.session.Send<FileCopyCommitResponse>(new FileCopyCommitRequest { SessionID = "put", Offset = data.Length, MD5Hash = MD5.Create().ComputeHash(data) });

            Assert.Equal(FileOperationStatus.Success, commit.CommandResponse);
            Assert.Equal(data, File.ReadAllBytes(destination));
        }

        [Fact]
        public void RefusesUploadsThatFailTheChecks()
        {
            var data = RandomBytes(1000);
            var destination = PathOf("bad.bin");
            Upload("bad", destination, data);
            var commit = this.session.Send<FileCopyCommitResponse>(new FileCopyCommitRequest { SessionID = "bad", Offset = data.Length, MD5Hash = MD5.Create().ComputeHash(new byte[1]) });
            Assert.Equal(FileOperationStatus.IntegrityCheckFailed, commit.CommandResponse);
            Assert.Contains("Integrity", commit.Message);
            Assert.False(File.Exists(destination));
            Assert.Empty(Directory.GetFiles(this.dir));

            // Too big for the disk: the refusal is followed by a commit response with the same status.
            var put = this.session.Send<PutFileResponse>(new PutFileRequest { RemoteFileName = destination, FileSize = long.MaxValue, SessionID = "full" });
            Assert.Equal(FileOperationStatus.DeviceFull, put.CommandResponse);
            Assert.Equal(FileOperationStatus.DeviceFull, this.session.Next<FileCopyCommitResponse>().CommandResponse);

            File.WriteAllText(destination, "there");
            Assert.Equal(FileOperationStatus.AlreadyExists, this.session.Send<PutFileResponse>(new PutFileRequest { RemoteFileName = destination, FileSize = 1, SessionID = "exists" }).CommandResponse);
            Assert.Equal(FileOperationStatus.AlreadyExists, this.session.Next<FileCopyCommitResponse>().CommandResponse);
        }

        [Fact]
        public void ReportsAMissingSourceAsNotFound()
        {
            var get = this.session.Send<GetFileResponse>(new GetFileRequest { SourceFile = PathOf("missing.txt"), SessionID = "missing" });
            Assert.Equal(FileOperationStatus.NotFound, get.CommandResponse);

            var copy = this.session.Send<FileCopyLocalResponse>(new FileCopyLocalRequest { SourceFile = PathOf("missing.txt"), DestinationFile = PathOf("copy.txt"), SessionID = "missing" });
            Assert.Equal(FileOperationStatus.NotFound, copy.CommandResponse);
        }

        [Fact]
        public void CopiesAFileOnTheDevice()
        {
            var data = RandomBytes(70000);
            File.WriteAllBytes(PathOf("source.bin"), data);

            var copy = this.session.Send<FileCopyLocalResponse>(new FileCopyLocalRequest { SourceFile = PathOf("source.bin"), DestinationFile = PathOf("copy.bin"), SessionID = "copy" });
            Assert.Equal(FileOperationStatus.Success, copy.CommandResponse);
            Assert.Equal(data.Length, copy.FileSize);
            long offset;
            while ((offset = this.session.Next<FileCopyStatusPost>().Offset) != -1)
            {
                Assert.InRange(offset, 1, data.Length);
            }

            var commit = this.session.Send<FileCopyCommitResponse>(new FileCopyCommitRequest { SessionID = "copy", Offset = data.Length, MD5Hash = new byte[0] });
            Assert.Equal(FileOperationStatus.Success, commit.CommandResponse);
            Assert.Equal(data, File.ReadAllBytes(PathOf("copy.bin")));
        }

        [Fact]
        public void CompressesFoldersAndFilesToAZipOnce()
        {
            Directory.CreateDirectory(PathOf("docs/sub"));
            File.WriteAllText(PathOf("docs/a.txt"), "alpha");
            File.WriteAllText(PathOf("docs/sub/b.txt"), "beta");
            File.WriteAllText(PathOf("c.txt"), "gamma");
            var request = new CompressionRequest { SessionID = "zip", DestinationFileName = PathOf("out#1.zip") };
            request.AddFile(new _File { Name = PathOf("docs"), FileType = FileTypeEnum.Folder });
            request.AddFile(new _File { Name = PathOf("c.txt"), FileType = FileTypeEnum.File });

            var response = this.session.Send<CompressionResponse>(request);
            Assert.Equal(CompressionOperationStatus.Success, response.Status);
            Assert.Equal(14, response.TotalBytes);
            Assert.Equal(14, this.session.Next<CompressionPost>().NoOfBytesProcessed);
            // A complete zip resumes by posting its completion again.
            Assert.Equal(CompressionOperationStatus.Complete, this.session.Send<CompressionPost>(new CompressionResumeRequest { SessionID = "zip" }).Status);
            Assert.Equal(CompressionResumeStatus.Success, this.session.Next<CompressionResumeResponse>().ResumeStatus);

            // The archive's name is written with '#' as ':'.
            using (var zip = ZipFile.OpenRead(PathOf("out:1.zip")))
            {
                Assert.Equal(new[] { "c.txt", "docs/a.txt", "docs/sub/b.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal("beta", new StreamReader(zip.GetEntry("docs/sub/b.txt").Open()).ReadToEnd());
            }

            Assert.Equal(CompressionOperationStatus.AlreadyExists, this.session.Send<CompressionResponse>(request).Status);
        }

        [Fact]
        public void AbortsARunningZipWhichThenNoLongerResumes()
        {
            Directory.CreateDirectory(PathOf("big"));
            var data = RandomBytes(5000000);
            for (int i = 0; i < 4; i++)
            {
                File.WriteAllBytes(PathOf($"big/{i}.bin"), data);
            }

            var request = new CompressionRequest { SessionID = "zip", DestinationFileName = PathOf("big.zip") };
            request.AddFile(new _File { Name = PathOf("big"), FileType = FileTypeEnum.Folder });
            // The tool zips on the thread that hands it the request, so that one runs beside the test.
            var zipping = Task.Run(() => this.session.Receive(request));
            Assert.Equal(CompressionOperationStatus.Success, this.session.Next<CompressionResponse>().Status);
            Assert.Equal(CompressionResumeStatus.Success, this.session.Send<CompressionResumeResponse>(new CompressionResumeRequest { SessionID = "zip" }).ResumeStatus);

            Assert.Equal(CompressionAbortStatus.Success, this.session.Send<CompressionAbortResponse>(new CompressionAbortRequest { SessionID = "zip" }).Status);
            Assert.Equal(CompressionOperationStatus.CompressDataCancelled, this.session.Next<CompressionPost>().Status);
            zipping.Wait();
            Assert.False(File.Exists(PathOf("big.zip")));
            Assert.Equal(CompressionResumeStatus.Failed, this.session.Send<CompressionResumeResponse>(new CompressionResumeRequest { SessionID = "zip" }).ResumeStatus);
        }
    }
}
