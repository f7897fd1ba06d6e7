using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace VeltaLio.Tests.Programs
{
    [Collection("Programs")]
    public class ServiceAndCleanupTests
    {
        [Fact]
        public void NotificationServiceWithoutArgumentFindsNoProgramFilesHere()
        {
            // Mono's Program Files folder is empty, which the service reports as a file failure (0x8402).
            Assert.Equal(0x8402, (int)Programs.Main("VeltaLio.Windows.NotificationService"));
        }

        [Fact]
        public void CleanupRemovesTheValuesAndSettingsFilesAndGoesPastAMissingService()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Renvivan\Assist"))
            {
                key.SetValue("Shortcut", "x");
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Renvivan\Assist"))
            {
                key.SetValue("InstallPath", "x");
            }
            var assist = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Assist");
            var nested = Path.Combine(assist, Path.GetRandomFileName());
            Directory.CreateDirectory(nested);
            Directory.CreateDirectory(Path.Combine(assist, "Data"));
            var settings = Path.Combine(nested, "settings.json");
            var kept = Path.Combine(nested, "other.json");
            File.WriteAllText(settings, "{}");
            File.WriteAllText(kept, "{}");

            Programs.Main("VeltaLio.Windows.Cleanup");

            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Renvivan\Assist"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Renvivan\Assist"));
            Assert.False(File.Exists(settings));
            Assert.False(Directory.Exists(Path.Combine(assist, "Data")));
            Assert.True(File.Exists(kept));
            Directory.Delete(nested, true);
        }
    }
}
