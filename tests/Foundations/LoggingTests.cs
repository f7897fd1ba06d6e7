using System.IO;
using System.Linq;
using VeltaLio.Diagnostics;
using VeltaLio.Diagnostics.Audit;
using Xunit;

namespace VeltaLio.Tests.Foundations
{
    public class LoggingTests
    {
        [Fact]
        public void ChannelWritesItsLevelAndDropsLowerOnes()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var channel = new TextFileLoggingChannel("test-log", folder, LogLevel.Warning);
            Logger.AddChannel(channel);

            Logger.LogWarning("Source", "Method", "kept line");
            Logger.LogVerbose("Source", "Method", "dropped line");

            var text = File.ReadAllText(channel.FilePath);
            Assert.Contains("[Source.Method] kept line", text);
            Assert.DoesNotContain("dropped line", text);

            Logger.EnableChannel("test-log", LogLevel.Debug);
            Logger.Log("now kept", "DEBUG");
            Assert.Contains("now kept", File.ReadAllText(channel.FilePath));
        }

        [Fact]
        public void AuditEventReachesItsFileAndTheListener()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            EventLogger.SetAuditFilesPath(folder);
            var channel = EventLogger.GetChannel("audit-test.log");
            EventRecord heard = null;
            void Listener(EventRecord r) => heard = r;
            EventLogger.EventRecordListener += Listener;
            try
            {
                FileManagerEvent.ListFile.LogEvent("listed /tmp");
            }
            finally
            {
                EventLogger.EventRecordListener -= Listener;
            }

            Assert.Equal("FileManager", heard.moduleName);
            Assert.Contains(EventLogger.ReadFileContent("audit-test.log"), l => l.Contains("ListFile: listed /tmp"));
            EventLogger.RemoveChannel("audit-test.log", true);
            Assert.False(File.Exists(channel.FileFullPath));
        }
    }
}
