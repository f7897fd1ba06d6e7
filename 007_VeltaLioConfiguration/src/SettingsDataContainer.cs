/*
 * Holds the process-wide settings store, a JSON container saved as settings.json. Local creates it
 * lazily under the app data folder on first access. Both SetLocalContainer overloads replace it,
 * with a given container or a new one at another path, so later Local calls return the
 * replacement. One lock guards creation and replacement.
 */
#region Namespace Using Directives

using Newtonsoft.Json.Linq;

#endregion Namespace Using Directives

namespace VeltaLio.Configuration
{
    public class SettingsDataContainer : JsonPersistentDataContainerBase
    {
        public static IPersistentDataContainer Local
        {
            get
            {
                lock (localLockObj)
                {
                    // After SetLocalContainer(null), the next access creates a fresh default
                    // container.
                    return localSettingsDataContainer ?? (localSettingsDataContainer = CreateContainer(GetAppDataFolder()));
                }
            }
        }

        /// <summary>
        /// Starts from an empty object, which the base constructor replaces with the contents of
        /// settings.json when that file can be read.
        /// </summary>
        protected SettingsDataContainer(string rootStoragePath)
            : base(rootStoragePath, new JObject())
        {
        }

        public static void SetLocalContainer(IPersistentDataContainer persistentDataContainer)
        {
            lock (localLockObj)
            {
                localSettingsDataContainer = persistentDataContainer;
            }
        }

        public static void SetLocalContainer(string rootStoragePath)
        {
            lock (localLockObj)
            {
                localSettingsDataContainer = CreateContainer(rootStoragePath);
            }
        }

        protected override string OnGetFileName()
        {
            return "settings.json";
        }

        #region Private : Variables and Methods

        private static readonly object localLockObj = new object();  // Lock

        private static IPersistentDataContainer localSettingsDataContainer;

        private static IPersistentDataContainer CreateContainer(string rootStoragePath)
        {
            return new SettingsDataContainer(rootStoragePath);
        }

        #endregion Private : Variables and Methods
    }
}
