using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace VeltaLio.Utils
{
    /// <summary>
    /// Cross platform File and Directory library with core utility functions.
    /// </summary>
    public static class FileHelper
    {
        private const string ExceptionLogCategory = "EXCEPTION";
        private const string ErrorLogCategory = "ERROR";
        private const string DebugLogCategory = "DEBUG";

        /// <summary>
        /// Checks the specified path for the invalid path chars.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True when path contains invalid chars, false when it doesn't.</returns>
        public static bool IsInvalidPath(string path)
        {
            return string.IsNullOrWhiteSpace(path) || path.Any(c => Path.GetInvalidPathChars().Contains(c));
        }

        /// <summary>
        /// Checks the specified path for the invalid file name chars.
        /// </summary>
        /// <param name="name">The path.</param>
        /// <returns>True when name contains invalid chars, false when it doesn't.</returns>
        public static bool IsInvalidFileName(string name)
        {
            return string.IsNullOrWhiteSpace(name) || name.Any(c => Path.GetInvalidFileNameChars().Contains(c));
        }

        /// <summary>
        /// Determines whether the specified location is a network path.
        /// </summary>
        /// <param name="location">path location to be checked.</param>
        /// <returns>True if it's network location, False otherwise.</returns>
        public static bool IsNetworkPath(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                return false;
            }

            // UNC paths are taken as network paths without asking the drive, because DriveInfo
            // cannot describe them.
            if (location.StartsWith("\\\\") || location.StartsWith("//"))
            {
                return true;
            }

            try
            {
                var driveInfo = new DriveInfo(Path.GetPathRoot(location));
                return driveInfo.DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the real location, where all application cache files are stored at home path.
        /// </summary>
        /// <param name="homepath">The home path.</param>
        /// <returns>real path for HomePath.</returns>
        internal static string GetHomePath(string homepath)
        {
            // With no home path, the first fixed drive root is used, or null when there are no
            // fixed drives.
            if (string.IsNullOrEmpty(homepath))
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(b => b.DriveType == DriveType.Fixed))
                {
                    homepath = drive.RootDirectory.FullName;
                    break;
                }

                return homepath;
            }

            return homepath;
        }

        /// <summary>
        /// Gets the default logging HomePath.
        /// </summary>
        /// <returns>Current user's Desktop Folder Path.</returns>
        public static string GetHomePath()
        {
            return GetHomePath(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        /// <summary>
        /// Checks current user permission on file system. Searches the home directory for files and sub directories.
        /// The search gets cancelled when <see cref="UnauthorizedAccessException"/> is thrown.
        /// </summary>
        /// <returns>True if user is allowed, false otherwise.</returns>
        public static bool CheckHomePathAccess()
        {
            // Only UnauthorizedAccessException means no access; any other failure, such as a
            // missing folder, still returns true.
            try
            {
                string path = GetHomePath();

                // checks home directory for files and folders.
                Directory.GetDirectories(path);
                Directory.GetFiles(path);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception ex)
            {
            }

            return true;
        }

        /// <summary>
        /// Calculates the object size in bytes.
        /// </summary>
        /// <param name="dataObject">Any serializable object.</param>
        /// <returns>Size of the serialized object in bytes.</returns>
        public static int GetObjectSize(object dataObject)
        {
            // Returns 0 when serialization fails, for example on a non-serializable type, so 0
            // does not mean empty.
            try
            {
                var bf = new BinaryFormatter();
                using var ms = new MemoryStream();
                bf.Serialize(ms, dataObject);
                return ms.ToArray().Length;
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Determines whether file content are suitable for gzip compression.
        /// </summary>
        /// <param name="fileName">file path to be compressed.</param>
        /// <param name="testSize">Size of the data to be tested in bytes.</param>
        /// <returns>True if file should be compressed, false otherwise.</returns>
        public static bool IsGZipCompressRequired(string fileName, int testSize)
        {
            // Network files are never compressed, which avoids reading them for the test.
            if (IsNetworkPath(fileName))
            {
                return false;
            }

            bool isCompressRequired = false;

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }

            var fi = new FileInfo(fileName);
            // Files smaller than the test size are never compressed.
            if (testSize > fi.Length)
            {
                return false;
            }

            string tmpPath = null;

            try
            {
                const int bufferLength = 4096;
                byte[] buffer = new byte[bufferLength];

                tmpPath = Path.GetTempFileName();

                long totalBytesRead = 0L;

                // compress tempStream into zipped temp file.
                // manually performed here instead of function overload
                // to release file and dispose compressed data.
                using (var reader = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var writer = File.Open(tmpPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var gzipstream = new GZipStream(writer, CompressionMode.Compress))
                {
                    int bytesRead;
                    // The loop tests the count only after a read, so up to one extra 4096-byte
                    // buffer past testSize is compressed; with testSize 10000 it writes 12288
                    // bytes.
                    while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) != 0
                           && testSize > totalBytesRead)
                    {
                        gzipstream.Write(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                    }
                }

                // get zipped temp file info
                var tmpFileInfo = new FileInfo(tmpPath);

                // zipped content's 10 percent should be smaller than testData bytes.
                isCompressRequired = tmpFileInfo.Length < testSize - (testSize / 10);

                // release temp file in system.
                File.Delete(tmpPath);
            }
            catch (Exception)
            {
                if (tmpPath != null)
                {
                    try
                    {
                        File.Delete(tmpPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return isCompressRequired;
        }

        /// <summary>
        /// Applies GZip compression on given bytes array.
        /// </summary>
        /// <param name="data">data to be compressed in bytes[].</param>
        /// <returns>compressed data in bytes.</returns>
        public static byte[] GZipCompress(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            byte[] outData = null;

            using (MemoryStream sourse = new MemoryStream(data))
            using (MemoryStream gzipOutput = new MemoryStream())
            {
                // The gzip stream must be closed before ToArray so the footer is flushed into the
                // output.
                using (GZipStream stream = new GZipStream(gzipOutput, CompressionMode.Compress))
                {
                    int buffSize = 4096;
                    byte[] buff = new byte[buffSize];
                    int bytesRead = 0;
                    while ((bytesRead = sourse.Read(buff, 0, buffSize)) > 0)
                    {
                        stream.Write(buff, 0, bytesRead);
                    }
                }

                outData = gzipOutput.ToArray();
            }

            return outData;
        }

        /// <summary>
        /// Applies GZip decompression on given bytes array.
        /// </summary>
        /// <param name="data">compressed data to be decompressed.</param>
        /// <returns>decompressed data in bytes.</returns>
        public static byte[] GZipDecompress(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            byte[] outData = null;

            using (MemoryStream output = new MemoryStream())
            using (MemoryStream buffer = new MemoryStream(data))
            {
                // Corrupt input throws from this method; there is no catch.
                using (GZipStream stream = new GZipStream(buffer, CompressionMode.Decompress))
                {
                    int buffSize = 4096;
                    byte[] buff = new byte[buffSize];
                    int bytesRead = 0;
                    while ((bytesRead = stream.Read(buff, 0, buffSize)) > 0)
                    {
                        output.Write(buff, 0, bytesRead);
                    }
                }

                outData = output.ToArray();
            }

            return outData;
        }

        /// <summary>
        /// Checks stored files for corruption.
        /// </summary>
        /// <param name="fileName">file to be checked.</param>
        /// <param name="length">length of bytes to be checked.</param>
        /// <param name="md5Hash">checksum to be compared with for validity.</param>
        /// <returns>True if validation is success, false otherwise.</returns>
        public static bool CheckFileIntegrity(string fileName, long length, byte[] md5Hash)
        {
            // A null hash is a caller error and throws, whereas a file that cannot be hashed only
            // gives false.
            if (md5Hash == null)
            {
                throw new ArgumentNullException($"{nameof(FileHelper)}.{nameof(CheckFileIntegrity)}: {nameof(md5Hash)}");
            }

            // Get the File MD5 hash
            byte[] fileMd5Hash = GetFileMD5Hash(fileName, length);

            // If the File hash is null something is wrong so return false
            if (fileMd5Hash == null)
            {
                return false;
            }

            // If the File hash or source hash length is different return false;
            if (md5Hash.Length != fileMd5Hash.Length)
            {
                return false;
            }

            // Finally compare the hashes
            for (int i = 0; i < fileMd5Hash.Length; ++i)
            {
                // Comparison stops at the first differing byte.
                if (!md5Hash[i].Equals(fileMd5Hash[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the MD5 hash of the whole file.
        /// </summary>
        /// <param name="fileName">File to be processed.</param>
        /// <returns>MD5 hash in raw byte.</returns>
        public static byte[] GetFileMD5Hash(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            var length = new FileInfo(fileName).Length;
            return GetFileMD5Hash(fileName, length);
        }

        /// <summary>
        /// Gets the MD5 hash of the file with specified length of data.
        /// </summary>
        /// <param name="fileName">File to be processed.</param>
        /// <param name="length">Data length from start.</param>
        /// <returns>MD5 hash in raw byte.</returns>
        public static byte[] GetFileMD5Hash(string fileName, long length)
        {
            // Network files are never hashed, so CheckFileIntegrity always fails for them.
            if (IsNetworkPath(fileName))
            {
                return null;
            }

            if (!File.Exists(fileName))
            {
                return null;
            }

            try
            {
                // FileShare.None means a file another process holds open cannot be hashed, and
                // null is returned.
                using (var fStream = FileHandler.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var md5 = MD5.Create())
                {
                    // Loop the read chunk and add the progressiveHash with every read.
                    long countedBytes = 0;
                    byte[] readBuffer = new byte[4096];
                    while (true)
                    {
                        // Read the part thats requested.
                        int read = fStream.Read(readBuffer, 0, 4096);
                        if (read <= 0)
                        {
                            break;
                        }

                        // Check if its the message length thats requested or just return blockread.
                        if (length > 0 && (countedBytes + read > length))
                        {
                            read = (int)(length - countedBytes);

                            // This is an intermediary call to the transform block. dont forget to call final block to close it properly.
                            countedBytes += md5.TransformBlock(readBuffer, 0, read, readBuffer, 0);
                            break;
                        }
                        else
                        {
                            countedBytes += md5.TransformBlock(readBuffer, 0, read, readBuffer, 0);
                        }
                    }

                    // Need this call to finalize the hash.
                    md5.TransformFinalBlock(readBuffer, 0, 0);
                    return md5.Hash;
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }
    }
}
