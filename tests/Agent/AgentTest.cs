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
    /// The agent keeps one settings and troubleshooting folder (its enrollment record holds on to
    /// it); the next run clears it.
    /// </summary>
    [Collection("Agent")]
    public abstract class AgentTest
    {
        protected static readonly string Folder = Path.Combine(Path.GetTempPath(), "veltalio-agent-tests");

        static AgentTest()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        protected AgentTest()
        {
            SettingsDataContainer.SetLocalContainer(Folder);
            TroubleshootingDataContainer.SetLocalContainer(Folder);
        }
    }
}
