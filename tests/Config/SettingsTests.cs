using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using VeltaLio.Application.Localization;
using VeltaLio.Configuration;
using Xunit;

namespace VeltaLio.Tests.Config
{
    public class SettingsTests : ConfigTest
    {
        [Fact]
        public void SettingsPersistAndReload()
        {
            SettingsDataContainer.Local.SetValue("TenantId", "tenant-1");
            SettingsDataContainer.Local.SetValue("AuthenticationMode", (ushort)2);

            SettingsDataContainer.SetLocalContainer(Folder);

            Assert.Equal("tenant-1", SettingsDataContainer.Local.GetValue<string>("TenantId"));
            Assert.Equal(2, SettingsDataContainer.Local.GetValue<ushort>("AuthenticationMode"));
            Assert.Equal(7, SettingsDataContainer.Local.GetDefaultValueIfNotExists("Missing", 7));
        }

        [Fact]
        public void SettingsAreSavedAfterAHolderOfTheFileLockDied()
        {
            var holder = new Thread(() => new Mutex(false, @"Global\settings.json").WaitOne());
            holder.Start();
            holder.Join();
            var saver = new Thread(() => SettingsDataContainer.Local.SetValue("TenantId", "tenant-1"));
            saver.Start();
            saver.Join();

            SettingsDataContainer.SetLocalContainer(Folder);

            Assert.Equal("tenant-1", SettingsDataContainer.Local.GetValue<string>("TenantId"));
        }

        [Fact]
        public void LocalizedTextsFallBackToEnglish()
        {
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                var manager = new InternationalizationManager();
                Assert.Equal("Copy to", manager.GetPropertyValue("Copy_To"));
                Assert.Null(manager.GetPropertyValue("No_Such_Key"));

                // A culture with texts of its own; the ones it lacks come from English.
                manager.CulturesToSupport[new CultureInfo("de-DE")] = new Dictionary<string, string> { { "Success", "Erfolg" } };
                manager.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("Erfolg", manager.GetPropertyValue("Success"));
                Assert.Equal("Failed", manager.GetPropertyValue("Failed"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void ClientPolicyInTheSettingsFolderPicksTheLocale()
        {
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                File.WriteAllText(Path.Combine(Folder, "clientpolicy.json"), "{}");

                var manager = new InternationalizationManager();

                // No French texts ship, so the first supported culture (English) is taken.
                Assert.Equal("en-US", SettingsDataContainer.Local.GetValue<string>("Locale-Policy"));
                Assert.Equal("Success", manager.GetPropertyValue("Success"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
