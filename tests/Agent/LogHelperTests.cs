using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using VeltaLio.Application.Agent;
using VeltaLio.Configuration;
using VeltaLio.Device;
using VeltaLio.Net.Pipes;
using Xunit;

namespace VeltaLio.Tests.Agent
{
    public class LogHelperTests : AgentTest
    {
        [Fact]
        public void ExportZipsTheLogsOfTheLastDays()
        {
            var logs = JsonPersistentDataContainerBase.GetAppLogsFolder();
            Directory.CreateDirectory(logs);
            var recent = Path.Combine(logs, $"aplog-test-{Guid.NewGuid():N}.log");
            var old = Path.Combine(logs, $"aplog-test-{Guid.NewGuid():N}.log");
            File.WriteAllText(recent, "recent");
            File.WriteAllText(old, "old");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-30));
            string zip = null;
            try
            {
                var (status, path) = LogHelper.Instance.ExportLogFiles(7);
                zip = path;

                Assert.Equal(StatusResults.Success, status);
                using (var archive = ZipFile.OpenRead(path))
                {
                    var names = archive.Entries.Select(e => e.Name).ToList();
                    Assert.Contains(Path.GetFileName(recent), names);
                    Assert.DoesNotContain(Path.GetFileName(old), names);
                }
            }
            finally
            {
                File.Delete(recent);
                File.Delete(old);
                if (zip != null)
                    File.Delete(zip);
            }
        }

        [Fact]
        public void DebugSwitchIsStoredAndReported()
        {
            (bool, string)? reported = null;
            Action<bool, string> listener = (enabled, time) => reported = (enabled, time);
            LogHelper.Instance.LogStatusUpdated += listener;
            try
            {
                LogHelper.Instance.SetLogStatus(true, "Jan-01-2030 10:00:00");
                Assert.True(ClientPolicyInformation.IsDebugEnabled);
                Assert.Equal((true, "Jan-01-2030 10:00:00"), reported);

                LogHelper.Instance.SetLogStatus(false, "Jan-01-2030 10:00:00");
                Assert.Equal((false, string.Empty), reported);
            }
            finally
            {
                LogHelper.Instance.LogStatusUpdated -= listener;
            }
        }
    }
}
