namespace VeltaLio.Configuration
{
    /// <summary>
    /// The application's own values (such as the locales) live in the settings store.
    /// </summary>
    public static class AppDataContainer
    {
        public static IPersistentDataContainer Local => SettingsDataContainer.Local;
    }
}
