/*
 * Stores a device's enrollment record as named values in a persistent key-value container. Every
 * property except State reads or writes one key on each access, so nothing is cached in this
 * object and every read reflects the container's current contents. The container comes from the
 * constructor and defaults to SettingsDataContainer.Local; the Settings property falls back to
 * that same local container whenever the held one is null. Reload passes through to whichever
 * container Settings returns, so later reads see whatever that container reloaded. State is kept
 * only in memory and is never written to the container.
 */
using VeltaLio.Configuration;

namespace VeltaLio.Device
{
    public class EnrollmentInfo : IEnrollmentInfo
    {
        /// <summary>
        /// May be null; reads and writes never touch it directly but go through Settings, which
        /// substitutes the local container.
        /// </summary>
        private IPersistentDataContainer _settings;

        public EnrollmentStatus State { get; set; } = EnrollmentStatus.NotRegistered;
        /// <summary>
        /// Chains to the other constructor, so a default-built instance and one built with
        /// SettingsDataContainer.Local behave the same.
        /// </summary>
        public EnrollmentInfo() : this(SettingsDataContainer.Local)
        {
        }
        public EnrollmentInfo(IPersistentDataContainer settings)
        {
            _settings = settings;
        }

        public void Reload()
        {
            Settings.Reload();
        }

        /// <summary>
        /// Setting this to null does not break access: later reads and writes go to
        /// SettingsDataContainer.Local until another container is assigned.
        /// </summary>
        internal IPersistentDataContainer Settings
        {
            get
            {
                return _settings ?? SettingsDataContainer.Local;
            }

            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// The stored key is the property name via nameof, so renaming this property changes the
        /// key and earlier stored values are no longer found under the new name.
        /// </summary>
        public bool IsEnrolled
        {
            get
            {
                return Settings.GetValue<bool>(nameof(IsEnrolled));
            }
            set
            {
                Settings.SetValue(nameof(IsEnrolled), value);
            }
        }

        public string AnchorUrl
        {
            get
            {
                return Settings.GetValue<string>(nameof(AnchorUrl));
            }
            set
            {
                Settings.SetValue(nameof(AnchorUrl), value);
            }
        }
        /// <summary>
        /// Stored under the literal "AltDeviceId" rather than the property name, so renaming the
        /// property keeps existing data, but editing the string would leave old values under the
        /// previous key.
        /// </summary>
        public string AlternativeDeviceId
        {
            get
            {
                return Settings.GetValue<string>("AltDeviceId");
            }
            set
            {
                Settings.SetValue(name: "AltDeviceId", value: value);
            }
        }
        public string Uuid
        {
            get
            {
                return Settings.GetValue<string>("Uuid");
            }
            set
            {
                Settings.SetValue(name: "Uuid", value: value);
            }
        }

        public string Id
        {
            get
            {
                return Settings.GetValue<string>(nameof(Id));
            }
            set
            {
                Settings.SetValue(name: nameof(Id), value: value);
            }
        }

        public string Pin
        {
            get
            {
                return Settings.GetValue<string>(nameof(Pin));
            }
            set
            {
                Settings.SetValue(name: nameof(Pin), value: value);
            }
        }

        public byte[] Key
        {
            get
            {
                return Settings.GetValue<byte[]>(nameof(Key));
            }
            set
            {
                Settings.SetValue(name: nameof(Key), value: value);
            }
        }

        /// <summary>
        /// The key "DeviceID" differs from the property name in letter case; any code reading the
        /// container directly must use this exact spelling.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return Settings.GetValue<string>("DeviceID");
            }
            set
            {
                Settings.SetValue(name: "DeviceID", value: value);
            }
        }
        public string TenantId
        {
            get
            {
                return Settings.GetValue<string>(nameof(TenantId));
            }
            set
            {
                Settings.SetValue(name: nameof(TenantId), value: value);
            }
        }
        public string ServerAlias
        {
            get
            {
                return Settings.GetValue<string>(nameof(ServerAlias));
            }
            set
            {
                Settings.SetValue(name: nameof(ServerAlias), value: value);
            }
        }
        public string TinyUrl
        {
            get
            {
                return Settings.GetValue<string>(nameof(TinyUrl));
            }
            set
            {
                Settings.SetValue(name: nameof(TinyUrl), value: value);
            }
        }
        public int DeviceOwnership
        {
            get
            {
                return Settings.GetValue<int>(nameof(DeviceOwnership));
            }
            set
            {
                Settings.SetValue(name: nameof(DeviceOwnership), value: value);
            }
        }
        public int CryptoSuite
        {
            get
            {
                return Settings.GetValue<int>(nameof(CryptoSuite));
            }
            set
            {
                Settings.SetValue(name: nameof(CryptoSuite), value: value);
            }
        }


        /// <summary>
        /// Both this and PKOI are stored as single bytes under keys equal to their names.
        /// </summary>
        public byte PKOID
        {
            get
            {
                return Settings.GetValue<byte>(nameof(PKOID));
            }
            set
            {
                Settings.SetValue(name: nameof(PKOID), value: value);
            }
        }

        public byte PKOI
        {
            get
            {
                return Settings.GetValue<byte>(nameof(PKOI));
            }
            set
            {
                Settings.SetValue(name: nameof(PKOI), value: value);
            }
        }

        /// <summary>
        /// Each value is read from the container at the moment of formatting; Id, Pin, Key,
        /// ServerAlias, TinyUrl, DeviceOwnership, CryptoSuite, the PKO values and State are not
        /// included.
        /// </summary>
        public override string ToString()
        {
            return $"IsEnrolled: {IsEnrolled}, DeviceId: {DeviceId}, AlternativeDeviceId: {AlternativeDeviceId}, Uuid: {Uuid}, AnchorUrl: {AnchorUrl}, TenantId: {TenantId}";
        }
    }
}
