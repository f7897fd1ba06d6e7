using System;
using System.IO;
using VeltaLio.Configuration;
using VeltaLio.Configuration.Troubleshooting;
using Xunit;

namespace VeltaLio.Tests.Config
{
    /// <summary>
    /// The settings store and the authenticator are process-wide, so these tests run one at a time.
    /// </summary>
    [CollectionDefinition("Config", DisableParallelization = true)]
    public class ConfigCollection
    {
    }

    /// <summary>
    /// Each test gets its own settings and troubleshooting folder.
    /// </summary>
    [Collection("Config")]
    public abstract class ConfigTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "veltalio-config-tests", Path.GetRandomFileName());

        protected ConfigTest()
        {
            SettingsDataContainer.SetLocalContainer(Folder);
            TroubleshootingDataContainer.SetLocalContainer(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
