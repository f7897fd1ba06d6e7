using System;
using System.IO;
using System.Linq;

namespace VeltaLio.Utils
{
    /// <summary>
    /// File handler with core utility functions.
    /// </summary>
    public static class FileHandler
    {
        /// <summary>
        /// Occurs when <see cref="FileHandler"/> function is applied on a file path that has invalid characters or has read-only attribs.
        /// </summary>
        public static event FileHandlerExceptionEventHandler Exception;

        /// <summary>
        /// One lock for the whole process serializes all writes from WriteFileContent and
        /// WriteFileContentAsBytes, even to unrelated files.
        /// </summary>
        private static readonly object writeLock = new object();

        /// <summary>
        /// Checks the specified path for the invalid path chars.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True when path contains invalid chars, false when it doesn't.</returns>
        public static bool IsInvalidPath(string path)
        {
            // Null, empty and whitespace count as invalid, so every guarded method refuses them
            // before touching the file system.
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
        /// Opens a file.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <param name="mode">File stream opening mode.</param>
        /// <param name="access">File access method.</param>
        /// <param name="share">File stream sharing.</param>
        /// <returns>FileStream object for the file.</returns>
        public static FileStream Open(string path, FileMode mode = FileMode.Append, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.None)
        {
            return HandleException(path, () =>
            {
                var fileInfo = new FileInfo(path); // leave it for using to dispose it
                // Append mode only permits write access.
                return fileInfo.Open(mode, mode == FileMode.Append && access == FileAccess.ReadWrite ? FileAccess.Write : access, share);
            });
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <returns>True if it was deleted, false if it doesn't exists.</returns>
        public static bool DeleteFile(string path)
        {
            // A missing file gives false; an I/O or access failure also gives false but raises the
            // Exception event first.
            return HandleException(path, () =>
            {
                var fileInfo = new FileInfo(path);
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Deletes a folder.
        /// </summary>
        /// <param name="path">Full path of folder.</param>
        /// <returns>True if it was deleted, false if it doesn't exists.</returns>
        public static bool DeleteFolder(string path)
        {
            // Defaults to recursive, so a non-empty folder is removed with everything inside it.
            return DeleteFolder(path, true);
        }

        /// <summary>
        /// Deletes a folder.
        /// </summary>
        /// <param name="path">Full path of folder.</param>
        /// <param name="recursive">Whether <paramref name="path"/> and files/subfolders within the directory are to be removed.</param>
        /// <returns>True if it was deleted, false if it doesn't exists.</returns>
        public static bool DeleteFolder(string path, bool recursive)
        {
            return HandleException(path, () =>
            {
                var folderInfo = new DirectoryInfo(path);
                if (folderInfo.Exists)
                {
                    folderInfo.Delete(recursive);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Create a folder.
        /// </summary>
        /// <param name="path">Full path of folder.</param>
        /// <returns>True if it was created, false if it already exists.</returns>
        public static bool CreateFolder(string path)
        {
            return HandleException(path, () =>
            {
                var folderInfo = new DirectoryInfo(path);
                // An existing folder returns false, so callers cannot tell "already there" from a
                // guarded failure without the event.
                if (!folderInfo.Exists)
                {
                    folderInfo.Create();
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Read file contents.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <returns>file contents as string.</returns>
        public static string ReadFileContent(string path)
        {
            try
            {
                // Relative paths are rejected here so the result never depends on the current
                // working directory; such paths and missing files both return null.
                if (!IsInvalidPath(path) && Path.IsPathRooted(path))
                {
                    var fileInfo = new FileInfo(path);
                    if (fileInfo.Exists)
                    {
                        return File.ReadAllText(fileInfo.FullName);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Read file contents.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <returns>file contents as bytes.</returns>
        public static byte[] ReadFileContentAsBytes(string path)
        {
            try
            {
                if (!IsInvalidPath(path) && Path.IsPathRooted(path))
                {
                    var fileInfo = new FileInfo(path);
                    if (fileInfo.Exists)
                    {
                        return FileToByteArray(fileInfo.FullName);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads a file to a byte array.
        /// </summary>
        /// <param name="fileName">Full path of file.</param>
        /// <returns>an array of bytes read from the file.</returns>
        public static byte[] FileToByteArray(string fileName)
        {
            try
            {
                byte[] buff = null;
                if (!IsInvalidPath(fileName) && Path.IsPathRooted(fileName))
                {
                    // Sharing ReadWrite lets a file another process is still writing to be read.
                    using var reader = Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var binaryReader = new BinaryReader(reader);
                    // The length is cast to int, so this path only covers files under 2 GB.
                    buff = binaryReader.ReadBytes((int)reader.Length);
                }

                return buff;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Write a file with data bytes.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <param name="bytes">data to be written in bytes.</param>
        /// <returns>True if it was written correctly, false otherwise.</returns>
        public static bool WriteFileContentAsBytes(string path, byte[] bytes)
        {
            try
            {
                if (!IsInvalidPath(path) && Path.IsPathRooted(path))
                {
                    var fileInfo = new FileInfo(path);
                    // Creates the parent folder first because WriteAllText and WriteAllBytes fail
                    // when the directory is missing.
                    if (!fileInfo.Exists && fileInfo.Directory != null && !fileInfo.Directory.Exists)
                    {
                        CreateFolder(fileInfo.Directory.FullName);
                    }

                    lock (writeLock)
                    {
                        File.WriteAllBytes(fileInfo.FullName, bytes);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Write a file with given file contents.
        /// </summary>
        /// <param name="path">Full path of file.</param>
        /// <param name="fileContent">file contents as string.</param>
        /// <returns>True if it was written correctly, false otherwise.</returns>
        public static bool WriteFileContent(string path, string fileContent)
        {
            try
            {
                if (!IsInvalidPath(path) && Path.IsPathRooted(path))
                {
                    var fileInfo = new FileInfo(path);
                    if (!fileInfo.Exists && fileInfo.Directory != null && !fileInfo.Directory.Exists)
                    {
                        CreateFolder(fileInfo.Directory.FullName);
                    }

                    lock (writeLock)
                    {
                        File.WriteAllText(fileInfo.FullName, fileContent);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Move a file from source to destination.
        /// </summary>
        /// <param name="sourceFileName">source file name.</param>
        /// <param name="destFileName">destination file name.</param>
        /// <returns>True if it was moved correctly, false otherwise.</returns>
        public static bool MoveFile(string sourceFileName, string destFileName)
        {
            return HandleException(sourceFileName, () =>
            {
                // Only the destination is checked here; the source is checked by HandleException.
                // A missing source still returns true without moving anything.
                if (!IsInvalidPath(destFileName) && Path.IsPathRooted(destFileName))
                {
                    var fileInfo = new FileInfo(sourceFileName);
                    if (fileInfo.Exists)
                    {
                        fileInfo.MoveTo(destFileName);
                    }

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Move a folder from source to destination.
        /// </summary>
        /// <param name="source">source folder path.</param>
        /// <param name="destination">destination folder path.</param>
        /// <returns>True if it was moved correctly, false otherwise.</returns>
        public static bool MoveFolder(string source, string destination)
        {
            return HandleException(source, () =>
            {
                if (!IsInvalidPath(destination) && Path.IsPathRooted(destination))
                {
                    var dirInfo = new DirectoryInfo(source);
                    if (dirInfo.Exists)
                    {
                        dirInfo.MoveTo(destination);
                    }

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Check access for the specified directory path.
        /// </summary>
        /// <param name="directoryPath">path of directory.</param>
        /// <returns>True if it has access, false otherwise.</returns>
        public static bool HasWriteAccess(string directoryPath)
        {
            bool isAccessible = false;

            try
            {
                // Invalid or relative paths report no access without attempting a probe.
                if (IsInvalidPath(directoryPath) || !Path.IsPathRooted(directoryPath))
                {
                    return isAccessible;
                }

                // Probing with a real create is needed because attributes and ACLs alone cannot
                // show effective write rights. DeleteOnClose removes the probe file when the using
                // block ends.
                using (File.Create(Path.Combine(directoryPath, "writetest"), 1024, FileOptions.DeleteOnClose))
                {
                    isAccessible = true;
                }
            }
            catch
            {
                return isAccessible;
            }

            return isAccessible;
        }

        /// <summary>
        /// Handles exceptions while calling a function.
        /// </summary>
        /// <typeparam name="T">function return type.</typeparam>
        /// <param name="path">path of file or directory.</param>
        /// <param name="callFunc">execution function.</param>
        /// <returns>returns a value for type T.</returns>
        public static T HandleException<T>(string path, Func<T> callFunc)
        {
            try
            {
                if (!IsInvalidPath(path) && Path.IsPathRooted(path))
                {
                    return callFunc.Invoke();
                }
            }
            catch (IOException ioex)
            {
                HandleException(path, ioex);
            }
            catch (UnauthorizedAccessException uaex)
            {
                HandleException(path, uaex);
            }
            catch (NotSupportedException nsex)
            {
                HandleException(path, nsex);
            }

            return default;
        }

        private static void HandleException(string path, Exception ex)
        {
            // The exception object itself is passed as the event sender.
            Exception?.Invoke(ex, new FileHandlerExceptionEventArgs
            {
                Path = path,
                Exception = ex
            });
        }
    }
}
