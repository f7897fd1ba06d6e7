using System;
using System.IO;
using VeltaLio.Configuration;
using VeltaLio.Configuration.Troubleshooting;
using Xunit;

namespace VeltaLio.Tests.Agent
{
    /// <summary>
    /// The agent's settings, logs and controller are process-wide, so its tests run one at a time.
    /// </summary>
    [CollectionDefinition("Agent", DisableParallelization = true)]
    public class AgentCollection
    {
    }

    /// <summary>
    /// Each test gets its own settings and troubleshooting folder.
    /// </summary>
    [Collection("Agent")]
    public abstract class AgentTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "veltalio-agent-tests", Path.GetRandomFileName());

        protected AgentTest()
        {
            SettingsDataContainer.SetLocalContainer(Folder);
            TroubleshootingDataContainer.SetLocalContainer(Folder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
