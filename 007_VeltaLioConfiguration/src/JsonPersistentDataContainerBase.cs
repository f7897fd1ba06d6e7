/*
 * Keeps a set of key/value pairs as a JSON object in memory and mirrors it to one JSON file under
 * a storage folder, with helpers to read and write other files in that folder. A subclass supplies
 * the file name. The constructor stores the initial object and then calls SetStorageLocation,
 * whose FileName assignment runs LoadFile; that replaces the object with the file's contents when
 * the file can be read. Each SetValue writes the whole object back through SaveFile under a named
 * mutex. Static helpers pick a per-platform root folder, and protected values go through Windows
 * DPAPI, which throws elsewhere and so yields defaults.
 */
#region Namespace Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using VeltaLio.Diagnostics;
using VeltaLio.Serialization;
using VeltaLio.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion Namespace Using Directives

namespace VeltaLio.Configuration
{
    public abstract class JsonPersistentDataContainerBase : IPersistentDataContainer
    {
        /// <summary>
        /// Wraps a named system mutex so that separate processes using the same name take turns.
        /// Callers use it only through Acquire inside a using block, because a mutex must be
        /// released by the thread that took it.
        /// </summary>
        private class FileLock : IDisposable
        {
            private Mutex mutex;

            private FileLock(string name)
            {
                mutex = new Mutex(false, name, out _);
            }

            public static IDisposable Acquire(string name)
            {
                // Backslashes and slashes become dots because a further backslash is not allowed
                // after the Global prefix. For example, C:\Data\settings.json becomes
                // Global\C:.Data.settings.json, and a bare settings.json becomes
                // Global\settings.json. The Global prefix shares the mutex across all Windows
                // sessions.
                var fileLock = new FileLock($"Global\\{name.Replace('\\', '.').Replace('/', '.')}");
                // Blocks with no timeout until the lock is free. If another process died holding
                // it, WaitOne throws AbandonedMutexException with the mutex owned by this thread,
                // so the lock is taken all the same.
                try
                {
                    fileLock.mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }
                // The caller owns the returned lock and must dispose it to release the mutex.
                return fileLock;
            }

            /// <summary>
            /// Releases ownership before disposing the handle. Setting the field to null makes any
            /// later Dispose call do nothing.
            /// </summary>
            public void Dispose()
            {
                mutex?.ReleaseMutex();
                mutex?.Dispose();
                mutex = null;
            }
        }

        /// <summary>
        /// Backing field for FileName. It is written only through the FileName setter, so every
        /// assignment also reloads the data.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Matched with Contains, so any file name that includes this text skips the Windows folder
        /// ACL changes in SetStorageLocation and gets an extra read bit for others in SaveFile on
        /// Linux.
        /// </summary>
        private readonly string _troubleshootingFileName = "troubleshooting.json";

        /// <summary>
        /// Override to Get FileName For Particular Object. Must return a valid file name.
        /// </summary>
        protected abstract string OnGetFileName();

        /// <summary>
        /// Initializes container object.
        /// </summary>
        /// <param name="rootStoragePath">Location where the object should be saved.</param>
        /// <param name="dataObj">Object that contains key/value pairs to be serialized.</param>
        protected JsonPersistentDataContainerBase(string rootStoragePath, JObject dataObj)
        {
            // Assigned before SetStorageLocation so that LoadFile keeps this object when no file
            // can be read. LoadFile creates an empty object only when DataObject is still null.
            DataObject = dataObj;

            SetStorageLocation(rootStoragePath);
        }

        public JObject DataObject { get; protected set; }

        public string Location { get; protected set; }

        protected virtual string FileName
        {
            get => fileName;
            // Every assignment triggers LoadFile, so setting the file name replaces DataObject
            // with the file's contents if the file exists and parses.
            private set
            {
                fileName = value;
                LoadFile();
            }
        }

        public static string GetAppDataFolder()
        {
            var root = GetCommonAppDataFolder();
            // The result is the root from GetCommonAppDataFolder plus Data, for example
            // <root>/Assist/Data. The folder is not created here.
            return Path.Combine(root, "Data");
        }

        public static string GetAppLogsFolder()
        {
            var root = GetCommonAppDataFolder();
            var logsFolder = Path.Combine(root, "Logs");

            // Side effect: each call makes sure the AuditLogs sibling folder exists and, if it is
            // writable, points the audit logger at it. The Logs folder itself is only computed,
            // not created.
            UpdateAppAuditLogsFolder();

            return logsFolder;
        }

        public static void UpdateAppAuditLogsFolder()
        {
            var root = GetCommonAppDataFolder();
            var auditLogsFolder = Path.Combine(root, "AuditLogs");
            if (!Directory.Exists(auditLogsFolder))
            {
                FileHandler.CreateFolder(auditLogsFolder);
            }

            // The audit logger is redirected only when the folder is writable; otherwise it keeps
            // its previous path.
            if (FileHandler.HasWriteAccess(auditLogsFolder))
            {
                VeltaLio.Diagnostics.Audit.EventLogger.SetAuditFilesPath(auditLogsFolder);
            }
        }

        protected static string GetCommonAppDataFolder()
        {
            string dir;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                dir = GetCommonAppDataRootFolderLinux();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                dir = GetCommonAppDataRootFolderOSX();
            }
            else
            {
                dir = GetCommonAppDataRootFolderWindows();
            }

            // Falls back to the entry assembly's folder when the platform lookup returns nothing
            // usable, such as an empty special-folder path.
            if (string.IsNullOrWhiteSpace(dir))
            {
                dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

            // Every root gets the Assist suffix, so data, logs and audit logs all sit under one
            // shared folder.
            return Path.Combine(dir, "Assist");
        }

        [ExcludeFromCodeCoverage]
        protected static string GetCommonAppDataRootFolderLinux()
        {
            // Withing Snaps use snap user data.
            var dir = Environment.GetEnvironmentVariable("SNAP_USER_DATA");
            // Without the snap variable, the machine-wide data folder is preferred, and the
            // program's own folder is used only when that folder is not writable.
            if (string.IsNullOrWhiteSpace(dir))
            {
                dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!FileHandler.HasWriteAccess(dir))
                {
                    // Outside Snap common sharing location is not accessible if confinement
                    // is enabled so we need to use local folder
                    var entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly != null)
                    {
                        dir = Path.GetDirectoryName(entryAssembly.Location);
                    }
                    else
                    {
                        // GetEntryAssembly can return null, for example when the code is hosted
                        // from unmanaged code, so the assembly running this code is used instead.
                        dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }
                }
            }

            DebugWriteLine("Using: " + dir);
            return dir;
        }

        protected static string GetCommonAppDataRootFolderOSX()
        {
            var dir = Path.Combine(Environment.GetFolderPath(
                                               Environment.SpecialFolder.UserProfile),
                                               "Library", "Application Support");

            // Unlike the Windows and Linux lookups, a folder that is not writable is only logged
            // here; the same path is still returned.
            if (!FileHandler.HasWriteAccess(dir))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.GetCommonAppDataFolder Path: " + dir + " Not Accessible!", "ERROR");
            }

            return dir;
        }

        protected static string GetCommonAppDataRootFolderWindows()
        {
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // When the machine-wide folder is not writable, such as for a standard user, the
            // program's own folder is used instead.
            if (!FileHandler.HasWriteAccess(dir))
            {
                dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

            return dir;
        }

        protected static void DebugWriteLine(string message)
        {
            DebugWriteLine(message, "DEBUG");
        }

        protected static void DebugWriteLine(string message, string category)
        {
            Logger.Log(message, category);
        }

        public bool SetStorageLocation(string rootStoragePath)
        {
            // A rejected path leaves Location and FileName as they were. On the constructor's call
            // both stay null, so SaveFile returns early and the file helpers report that the
            // location is not set.
            if (FileHelper.IsInvalidPath(rootStoragePath) || FileHelper.IsNetworkPath(rootStoragePath))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.SetStorageLocation Argument Invalid(rootStoragePath): " + rootStoragePath, "ERROR");
                return false;
            }

            // Normalizes to exactly one trailing separator so later Path.Combine calls join
            // cleanly. For example, /var/data and /var/data/ both become /var/data/.
            Location = $"{rootStoragePath.TrimEnd(Path.DirectorySeparatorChar)}{Path.DirectorySeparatorChar}";
            // Runs before the folder is created, so on a fresh location LoadFile finds no file and
            // the constructor's in-memory object is kept.
            FileName = OnGetFileName();

            try
            {
                if (!Directory.Exists(Location))
                {
                    FileHandler.CreateFolder(Location);
                }
                else
                {
                    DebugWriteLine("JsonPersistentDataContainerBase.SetStorageLocation Already Exists: " + Location, "DEBUG");
                }

                // Folder ACLs are changed only on Windows. A failure there is logged, and the
                // method still returns true because the folder itself exists.
                if (IsOsWindows)
                {
                    try
                    {
                        // Do not set folder permissions for troubleshooting file
                        if (FileName.Contains(_troubleshootingFileName))
                        {
                            // Returns before any ACL change, so the troubleshooting file's folder
                            // keeps its inherited permissions.
                            return true;
                        }
                        DirectoryInfo dInfo = new DirectoryInfo(Location);

                        DirectorySecurity dSecurity = dInfo.GetAccessControl();
                        // Turns off inheritance and copies the inherited rules in as explicit
                        // ones. The ACL is written and read back so that the copied rules appear
                        // among the explicit rules enumerated below.
                        dSecurity.SetAccessRuleProtection(true, true);
                        dInfo.SetAccessControl(dSecurity);

                        dSecurity = dInfo.GetAccessControl();
                        var sidUserAcctsGrp =
                            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                        // Enumerate Access Control List..
                        foreach (FileSystemAccessRule fRule in
                            dSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier)))
                        {
                            // Removes the explicit rules for the built-in Users group and leaves
                            // every other copied rule in place, so access granted through that
                            // group is gone.
                            if (fRule.IdentityReference == sidUserAcctsGrp)
                            {
                                // Remove this rule...
                                dSecurity.RemoveAccessRule(fRule);
                            }
                        }

                        // The removals change only the in-memory descriptor; this write applies
                        // them to the folder.
                        dInfo.SetAccessControl(dSecurity);
                    }
                    catch (Exception ex)
                    {
                        DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(SetStorageLocation)} Error setting folder permissions: {ex}", "ERROR");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(SetStorageLocation)} {ex}", "EXCEPTION");
                return false;
            }
        }

        public string GetValue(string name)
        {
            // A missing key and a failed conversion both yield null.
            return GetDefaultValueIfNotExists<string>(name, null);
        }

        public virtual T GetValue<T>(string name)
        {
            return GetDefaultValueIfNotExists<T>(name, default(T));
        }

        public T GetDefaultValueIfNotExists<T>(string name, T defaultValue)
        {
            try
            {
                // A key that exists but cannot be converted to T, for example the text abc read as
                // int, throws inside ToObject. The exception is logged and defaultValue is
                // returned, just as for a missing key. A null DataObject also ends in the catch.
                if (DataObject.ContainsKey(name))
                {
                    return DataObject.GetValue(name).ToObject<T>();
                }
                else
                {
                    return defaultValue;
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(GetDefaultValueIfNotExists)} {ex}", "EXCEPTION");
                return defaultValue;
            }
        }

        public virtual T GetProtectedValue<T>(string name)
        {
            try
            {
                // A byte array stored by SetValue is saved in the file as a base64 string, which
                // Json.NET turns back into bytes when asked for byte[].
                var protectedData = GetValue<byte[]>(name);
                if (null == protectedData)
                {
                    return default(T);
                }
                else if (0 == protectedData.Length)
                {
                    return default(T);
                }

                // Unprotect throws on platforms other than Windows, so there the catch below
                // returns default.
                var rawData = Unprotect(protectedData);
                if (null == rawData)
                {
                    return default(T);
                }

                // Unicode here means UTF-16 little-endian, the same encoding SetProtectedValue
                // uses before protecting.
                var json = Encoding.Unicode.GetString(rawData);
                if (string.IsNullOrEmpty(json))
                {
                    return default(T);
                }

                var obj = JsonConvert.DeserializeObject<T>(json);
                if (null == obj)
                {
                    return default(T);
                }

                return obj;
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(GetProtectedValue)} {ex}", "EXCEPTION");
                return default(T);
            }
        }

        public virtual void SetProtectedValue<T>(string name, T value)
        {
            try
            {
                // A null value leaves any existing stored value untouched rather than clearing it.
                if (null == value)
                {
                    return;
                }

                var json = JsonConvert.SerializeObject(value);
                var rawData = Encoding.Unicode.GetBytes(json);
                // Serializes to JSON, encodes as UTF-16, then encrypts for the current Windows
                // user. On other platforms Protect throws, so nothing is stored.
                var protectedData = Protect(rawData);

                SetValue(name, protectedData);
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(SetProtectedValue)} {ex}", "EXCEPTION");
            }
        }

        public virtual void SetValue<T>(string name, T value)
        {
            try
            {
                // Replacing and adding are split because JObject.Add throws when the key already
                // exists. A null value is stored as a JSON null, so the key stays present and
                // later reads give null or the type's default.
                if (DataObject.ContainsKey(name))
                {
                    DataObject[name] = value == null ? null : JToken.FromObject(value);
                }
                else
                {
                    DataObject.Add(name, value == null ? null : JToken.FromObject(value));
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(SetValue)} Of {typeof(T).Name} {ex}", "EXCEPTION");
            }
            // Runs even when the conversion above failed, so every call rewrites the whole file
            // from the current object.
            SaveFile();
        }

        public bool SetValueIfNotExists<T>(string name, T value)
        {
            try
            {
                if (DataObject.ContainsKey(name))
                {
                    return false;
                }
                // SetValue logs its own errors instead of throwing, so once this line runs the
                // method reports true.
                SetValue(name, value);
                return true;
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(SetValueIfNotExists)} Of {typeof(T).Name} {ex}", "EXCEPTION");
                return false;
            }
        }

        public virtual bool ReadAllBytes(string fileName, out byte[] bytes)
        {
            // Location stays empty until SetStorageLocation succeeds, and without it no path can
            // be formed.
            if (string.IsNullOrEmpty(Location))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.ReadAllBytes Storage Location Not Set!", "ERROR");
                bytes = null;
                return false;
            }

            if (FileHandler.IsInvalidFileName(fileName))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.ReadAllBytes Invalid File Name: " + fileName, "ERROR");
                bytes = null;
                return false;
            }

            try
            {
                var path = Path.Combine(Location, fileName);
                if (File.Exists(path))
                {
                    // Returns true whenever the file exists and the read does not throw; a missing
                    // file gives false with null bytes.
                    bytes = FileHandler.ReadFileContentAsBytes(path);
                    return true;
                }
                else
                {
                    DebugWriteLine("JsonPersistentDataContainerBase.ReadAllBytes File Not Found! Path: " + path, "ERROR");
                    bytes = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(ReadAllBytes)} {ex}", "EXCEPTION");
                bytes = null;
                return false;
            }
        }

        public virtual bool WriteAllBytes(string fileName, byte[] bytes)
        {
            if (string.IsNullOrEmpty(Location))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.WriteAllBytes Storage Location Not Set!", "ERROR");
                return false;
            }

            if (FileHelper.IsInvalidFileName(fileName))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.WriteAllBytes Invalid File Name: " + fileName, "ERROR");
                bytes = null;
                return false;
            }

            try
            {
                return FileHandler.WriteFileContentAsBytes(Path.Combine(Location, fileName), bytes);
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(WriteAllBytes)} {ex}", "EXCEPTION");
                return false;
            }
        }

        public virtual bool WriteAllText(string fileName, string contents)
        {
            if (string.IsNullOrEmpty(Location))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.WriteAllText Storage Location Not Set!", "ERROR");
                return false;
            }

            if (FileHelper.IsInvalidFileName(fileName))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.WriteAllText Invalid File Name: " + fileName, "ERROR");
                return false;
            }

            try
            {
                return FileHandler.WriteFileContent(Path.Combine(Location, fileName), contents);
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(WriteAllText)} {ex}", "EXCEPTION");
                return false;
            }
        }

        public virtual bool ReadAllText(string fileName, out string contents)
        {
            if (string.IsNullOrEmpty(Location))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.ReadAllText Storage Location Not Set!", "ERROR");
                contents = null;
                return false;
            }

            if (FileHelper.IsInvalidFileName(fileName))
            {
                DebugWriteLine("JsonPersistentDataContainerBase.ReadAllText Invalid File Name: " + fileName, "ERROR");
                contents = null;
                return false;
            }

            try
            {
                var path = Path.Combine(Location, fileName);
                if (File.Exists(path))
                {
                    contents = FileHandler.ReadFileContent(path);
                    return true;
                }
                else
                {
                    DebugWriteLine("JsonPersistentDataContainerBase.ReadAllText File Not Found! Path: " + path, "ERROR");
                    contents = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(ReadAllText)} {ex}", "EXCEPTION");
                contents = null;
                return false;
            }
        }

        public bool WriteObject<T>(string fileName, T obj)
        {
            try
            {
                // Uses the project's Json serializer rather than JsonConvert, so the text follows
                // that serializer's settings. The write then goes through WriteAllText and its
                // location and name checks.
                var serialized = Json.Serialize(obj);
                return WriteAllText(fileName, serialized);
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(WriteObject)}Of{typeof(T).Name} {ex}", "EXCEPTION");
                return false;
            }
        }

        public bool ReadObject<T>(string fileName, out T obj)
        {
            try
            {
                var serialized = "";
                if (!ReadAllText(fileName, out serialized))
                {
                    obj = default(T);
                    return false;
                }
                else if (string.IsNullOrEmpty(serialized))
                {
                    // An existing but empty file counts as success with a default object, whereas
                    // a missing or unreadable file returns false.
                    obj = default(T);
                    return true;
                }

                obj = Json.Deserialize<T>(serialized);
                return true;
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(ReadObject)}Of{typeof(T).Name} {ex}", "EXCEPTION");
                obj = default(T);
                return false;
            }
        }

        public bool Delete(string fileName)
        {
            try
            {
                // Location is not checked here; if it is null, Path.Combine throws and the catch
                // returns false.
                var filePath = Path.Combine(Location, fileName);
                if (File.Exists(filePath))
                {
                    // Removes any file in the storage folder by name, without taking the mutex
                    // used for the container's own file.
                    return FileHandler.DeleteFile(filePath);
                }
                else
                {
                    DebugWriteLine("JsonPersistentDataContainerBase.Delete(" + fileName + ":" + filePath + ") File Not Found! Path: " + filePath, "ERROR");
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(Delete)}({fileName}) {ex}", "EXCEPTION");
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                if (string.IsNullOrEmpty(Location))
                {
                    DebugWriteLine("JsonPersistentDataContainerBase.Delete Storage Location Not Set!", "ERROR");
                    return false;
                }

                // Deletes only the container's own file, while holding the mutex named after its
                // full path. The in-memory DataObject is left as is, so a later SetValue writes
                // the file again.
                var filePath = Path.Combine(Location, FileName);
                if (File.Exists(filePath))
                {
                    using (FileLock.Acquire(filePath))
                    {
                        File.Delete(filePath);
                        return true;
                    }
                }
                else
                {
                    DebugWriteLine("JsonPersistentDataContainerBase.Delete File Not Found! Path: " + filePath, "ERROR");
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(Delete)} Location:{Location} File:{FileName} {ex}", "EXCEPTION");
                return false;
            }
        }

        public virtual void Save()
        {
            // Writes the current object without changing any value, for callers that edited the
            // public DataObject directly.
            SaveFile();
        }

        public void Reload()
        {
            // Replaces DataObject with the file on disk. If the file is missing or fails to parse,
            // the in-memory data stays as it was.
            LoadFile();
        }

        /// <summary>
        /// Virtual so a subclass can override the platform check. It also decides whether
        /// SetStorageLocation edits ACLs and whether Protect and Unprotect work.
        /// </summary>
        protected virtual bool IsOsWindows =>
    RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        protected virtual bool IsOsLinux =>
    RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

        protected virtual bool IsOsOSX =>
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        /// <summary>
        /// Uses Windows DPAPI in current-user scope with no extra entropy, so the data is tied to
        /// the Windows account that protected it. Other platforms throw, and the callers above
        /// catch this.
        /// </summary>
        protected virtual byte[] Unprotect(byte[] encryptedData)
        {
            if (IsOsWindows)
            {
                return ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
            }

            throw new PlatformNotSupportedException("Unprotect is only supported in Windows.");
        }

        protected virtual byte[] Protect(byte[] data)
        {
            if (IsOsWindows)
            {
                return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            }

            throw new PlatformNotSupportedException("Protect is only supported in Windows.");
        }

        protected virtual void SaveFile()
        {
            // The name is empty when SetStorageLocation never reached its FileName assignment, and
            // then there is nowhere to write.
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }
            if (IsOsLinux)
            {
                var fullpath = Path.Combine(Location, FileName);
                // Creates an empty file first so the chmod below has a target. Both steps run on
                // every save and sit outside the try, so an exception here reaches the caller.
                if (!File.Exists(fullpath))
                {
                    using (File.CreateText(fullpath))
                    {
                    }
                }

                // Octal 0740: owner read/write/execute, group read.
                int rightsMask = 480;

                // These files when created are being written by root and shared with the user/user group.
                // That results in the file being root owned with user write permissions, file is not writable by the user.
                if (FileName.Contains(_troubleshootingFileName))
                {
                    // Add read rights for others.
                    rightsMask |= 4;
                }
                // For the troubleshooting file the mask becomes 480 | 4 = 484, which is octal
                // 0744; other files keep 0740.
                Syscall.chmod(fullpath, rightsMask);
            }

            try
            {
                // The mutex is named after the bare file name, so processes saving a file of that
                // name write one at a time, and each write covers the whole object.
                using (FileLock.Acquire(FileName))
                {
                    // JToken.ToString produces indented JSON. WriteAllText logs its own failures,
                    // and its false result is not checked here.
                    WriteAllText(FileName, DataObject.ToString());
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(SaveFile)} {ex}", "EXCEPTION");
            }
        }

        protected virtual void LoadFile()
        {
            try
            {
                var contents = "";
                // A missing file makes ReadAllText return false and log an error. The current
                // DataObject is then kept, or an empty one is created if there is none.
                if (!string.IsNullOrEmpty(FileName) && ReadAllText(FileName, out contents))
                {
                    // An empty or malformed file throws here. The catch logs it and DataObject
                    // keeps its previous value, which is null if the constructor was given null.
                    DataObject = JObject.Parse(contents);
                }
                else if (DataObject == null)
                {
                    DataObject = new JObject();
                }
            }
            catch (Exception ex)
            {
                DebugWriteLine($"{nameof(JsonPersistentDataContainerBase)}.{nameof(LoadFile)} {ex}", "EXCEPTION");
            }
        }
    }
}
