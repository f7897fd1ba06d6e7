namespace VeltaLio.Configuration
{
    /// <summary>
    /// Generic interface for persistent data container.
    /// </summary>
    public interface IPersistentDataContainer
    {
        #region Key-value crud
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="name">The name.</param>
        string GetValue(string name);

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="name">The name.</param>
        T GetValue<T>(string name);

        /// <summary>
        /// Gets the default value if not exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        T GetDefaultValueIfNotExists<T>(string name, T defaultValue);

        /// <summary>
        /// Gets the protected value.
        /// </summary>
        /// <param name="name">The name.</param>
        T GetProtectedValue<T>(string name);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        void SetValue<T>(string name, T value);

        /// <summary>
        /// Sets the value if not exists.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        bool SetValueIfNotExists<T>(string name, T value);

        /// <summary>
        /// Sets the protected value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        void SetProtectedValue<T>(string name, T value);
        #endregion

        #region File level crud
        /// <summary>
        /// Writes all bytes.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="bytes">The bytes.</param>
        bool WriteAllBytes(string fileName, byte[] bytes);

        /// <summary>
        /// Reads all bytes.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="bytes">The bytes.</param>
        bool ReadAllBytes(string fileName, out byte[] bytes);

        /// <summary>
        /// Writes all text.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="contents">The contents.</param>
        bool WriteAllText(string fileName, string contents);

        /// <summary>
        /// Reads all text.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="contents">The contents.</param>
        bool ReadAllText(string fileName, out string contents);

        /// <summary>
        /// Writes the object.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="obj">The object.</param>
        bool WriteObject<T>(string fileName, T obj);

        /// <summary>
        /// Reads the object.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="obj">The object.</param>
        bool ReadObject<T>(string fileName, out T obj);
        #endregion

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        string Location { get; }

        /// <summary>
        /// Sets the storage location.
        /// </summary>
        /// <param name="rootStoragePath">The root storage path.</param>
        bool SetStorageLocation(string rootStoragePath);

        /// <summary>
        /// Deletes the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        bool Delete(string fileName);

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        bool Delete();

        /// <summary>
        /// Saves this instance.
        /// </summary>
        void Save();

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        void Reload();
    }
}
