/*
 * Wraps a native file-manager client library behind the IFileManagerHelper operations. The library
 * is loaded once per process from a folder chosen by OS and CPU architecture. Each export is
 * resolved by name the first time a method needs it and kept in a static delegate. Public methods
 * copy strings into unmanaged memory as zero-terminated UTF-8, call the export, copy the results
 * back into managed messages, and free the buffers they allocated in finally blocks. Transfer
 * calls share a session id string across the native start, segment, commit, resume, abort and
 * cleanup calls, while local copy loops and zip compression run here and post their status through
 * a FileManager.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using VeltaLio.Diagnostics;
using VeltaLio.Utils;
using VeltaLio.Tools.FileManager;
using BearerMessages = VeltaLio.Tools.FileManager.BearerMessages;

namespace VeltaLio.Device.Tools.FileManager
{
    /// <summary>
    /// Instances share the static library handle and the cached delegates; only fmManager,
    /// _disposed and the compressions table belong to one instance. Abort and CompressionResume
    /// therefore find a managed zip only on the instance that started it.
    /// </summary>
    public sealed class IpcFileManagerHelper : IFileManagerHelper, IDisposable
    {
        /// <summary>
        /// The file name without its extension; LoadNativeLibrary adds the folder and extension,
        /// and GetNative puts it in its error message.
        /// </summary>
        private static readonly string LibBaseName = "lib_remote_file_manager_api";

        // Load the platform-specific library (so/dll) once
        private static readonly IntPtr s_libPtr = LoadNativeLibrary();
        /// <summary>
        /// Set only by Dispose(bool), so that a repeated Dispose does not call the native
        /// disconnect again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Never null once the constructor returns; used to post copy status messages and to write
        /// audit log entries.
        /// </summary>
        private readonly FileManager fmManager;

        /// <summary>
        /// The zips this helper runs in managed code, which the native library does not know, by session id: the
        /// post that tells the zip's end (its Status stays None while it runs) and the token that aborts it.
        /// </summary>
        private readonly ConcurrentDictionary<string, (BearerMessages.CompressionPost Post, CancellationTokenSource Abort)> compressions = new ConcurrentDictionary<string, (BearerMessages.CompressionPost, CancellationTokenSource)>();
        /// <summary>
        /// 64 * 1024 = 65536 bytes; SegmentSize always reports this value, whatever segment sizes
        /// are passed to StartCopyLocal, StartPutFile or StartGetFile.
        /// </summary>
        public const int DefaultSegmentSize = 64 * 1024;

        public int SegmentSize => DefaultSegmentSize;

        /// <summary>
        /// Used only by FreeNativeBuffer, for the buffers that fm_read and fm_process_segment hand
        /// back; arrays from the drive and list calls go back through the library's own fm_free_*
        /// exports instead.
        /// </summary>
        [DllImport("libc", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl)]
        private static extern void free(IntPtr ptr);

        /// <summary>
        /// Runs once, from the static initializer of s_libPtr. If it throws, the exception reaches
        /// callers as a TypeInitializationException on first use of the class, and the type stays
        /// unusable for the rest of the process.
        /// </summary>
        private static IntPtr LoadNativeLibrary()
        {
            string os = GetOsName();
            // determine expected extension
            string ext = GetLibExtension();

            string asmDir = GetAssemblyDirectory();
            // For an assembly in /opt/app on Linux x64 this gives
            // /opt/app/native/lib/linux/x64/lib_remote_file_manager_api.so; on Windows Arm64 it
            // gives ...\native\lib\windows\arm64\lib_remote_file_manager_api.dll. The architecture
            // folder is the lower-cased enum name.
            string libPath = $"{asmDir}{Path.DirectorySeparatorChar}native{Path.DirectorySeparatorChar}lib{Path.DirectorySeparatorChar}{os.ToLower()}{Path.DirectorySeparatorChar}{RuntimeInformation.ProcessArchitecture.ToString().ToLower()}{Path.DirectorySeparatorChar}{LibBaseName}.{ext}";
            Logger.LogInformation("IpcFileManagerHelper", "LoadNativeLibrary", "Loading native IPC client: " + libPath);
            IntPtr h = NativeLibraryManager.Api.LoadLibrary(libPath);
            // A zero handle is the only failure signal checked; it is logged with the full path
            // and turned into an exception so the static field is never left at zero.
            if (h == IntPtr.Zero)
            {
                Logger.LogError("IpcFileManagerHelper", "LoadNativeLibrary", "Failed to load native library: " + libPath);
                throw new InvalidOperationException("Unable to load IPC client library: " + libPath);
            }
            Logger.LogInformation("IpcFileManagerHelper", "LoadNativeLibrary", "Loaded: " + libPath);
            return h;
        }

        /// <summary>
        /// Any platform that is neither Linux nor OSX falls through to "windows", so such a
        /// platform looks in the windows folder. GetLibExtension makes the same three-way choice
        /// and must stay in step with this one.
        /// </summary>
        private static string GetOsName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "linux";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "osx";
            return "windows";
        }

        private static string GetLibExtension()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "so";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return "dylib";
            return "dll";
        }

        /// <summary>
        /// Throws ArgumentNullException on a null manager, so the later null checks on fmManager
        /// always find it set.
        /// </summary>
        public IpcFileManagerHelper(FileManager fmManager)
        {
            this.fmManager = fmManager ?? throw new ArgumentNullException("fmManager");
        }

        // Get the actual folder containing the executable, not CWD (for macOS compatibility)
        private static string GetAssemblyDirectory()
        {
            UriBuilder uri = new UriBuilder(typeof(IpcFileManagerHelper).Assembly.CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }

        // Resolve native exports at runtime instead of compile-time [DllImport].
        private static IntPtr GetNative(string symbol)
        {
            // A missing export throws NotSupportedException naming the symbol. A library lacking
            // an export therefore still loads, and fails only at the first call that needs that
            // export.
            IntPtr sym = NativeLibraryManager.Api.GetProcAddress(s_libPtr, symbol);
            if (sym == IntPtr.Zero)
                throw new NotSupportedException($"Native function '{symbol}' not found in {LibBaseName}");
            return sym;
        }

        // ---- Helpers to convert ----
        private static IntPtr ToUtf8(string s, out int len)
        {
            // A null string gives a zero pointer and length 0. Callers either skip freeing a zero
            // pointer or pass it to FreeHGlobal, which does nothing for zero.
            if (s == null) { len = 0; return IntPtr.Zero; }
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
            len = b.Length;
            // One extra byte holds the terminating zero the native side reads up to. For example,
            // "ä" encodes to 2 bytes, so 3 are allocated. The caller owns the block and must
            // release it with FreeHGlobal.
            IntPtr p = Marshal.AllocHGlobal(len + 1);
            Marshal.Copy(b, 0, p, len);
            Marshal.WriteByte(p, len, 0);
            return p;
        }

        /// <summary>
        /// Reads bytes up to the first zero, so a string ends at any embedded zero byte. It never
        /// frees p, and a zero pointer yields null, which Resume and CompressionResume treat the
        /// same as empty JSON.
        /// </summary>
        private static string FromUtf8(IntPtr p)
        {
            if (p == IntPtr.Zero) return null;
            int len = 0;
            while (Marshal.ReadByte(p, len) != 0) ++len;
            byte[] b = new byte[len];
            Marshal.Copy(p, b, 0, len);
            return System.Text.Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Any exception thrown by the libc free call is swallowed, so releasing a returned buffer
        /// never fails the operation that read it.
        /// </summary>
        private static void FreeNativeBuffer(IntPtr p)
        {
            if (p != IntPtr.Zero)
            {
                try { free(p); } catch { }
            }
        }

        // ---------- Native container types (for marshaling) ----------
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSystemDrive
        {
            /// <summary>
            /// The sequential layout and inline character arrays must match the native drive record
            /// byte for byte, because GetSystemDrive walks the returned array with a stride of
            /// Marshal.SizeOf of this struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string drive_name;
            public ulong total_size;
            public ulong used_size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string file_system;
        }

        /// <summary>
        /// List reads file_type 1 as a directory and every other value as a file; both times are
        /// Unix seconds, turned into UTC DateTime values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeFileRecord
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string name;
            public long size;
            public long create_time_unix_sec;
            public long last_write_unix_sec;
            public int file_type;
        }

        /// <summary>
        /// Returned by value from fm_get_disk_free_space; success is marshaled as a single byte
        /// (I1), so the native field must also be one byte wide.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeDiskSpace
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool success;
            public ulong free_bytes_available;
            public ulong total_bytes;
            public ulong total_free_bytes;
        }

        /// <summary>
        /// md5 and message point into native memory. Commit copies md5_len bytes from md5 when both
        /// are set, and reads message up to its zero byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeCommitResult
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool success;
            public int status;
            public IntPtr md5;
            public int md5_len;
            public IntPtr message;
        }

        // ---------- Native function delegates (replacing DllImports) ----------
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int get_system_drive_delegate(out IntPtr arrayPtr, out int count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool check_access_delegate(IntPtr folder_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool check_if_size_available_delegate(IntPtr dir_utf8, ulong fileSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NativeDiskSpace get_disk_free_space_delegate(IntPtr parent_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr get_parent_delegate(IntPtr path_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int list_delegate(IntPtr path_utf8, out IntPtr records_array, out int count);

        /// <summary>
        /// names_array is an unmanaged block of count pointers, each to a zero-terminated UTF-8
        /// name, which Exists builds before the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool exists_delegate([MarshalAs(UnmanagedType.I1)] bool isDir, IntPtr names_array, int count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long get_size_delegate(IntPtr name_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long get_directory_size_delegate(IntPtr dir_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool create_delegate(IntPtr name_utf8, [MarshalAs(UnmanagedType.I1)] bool isDir, out int status);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool delete_delegate(IntPtr name_utf8, [MarshalAs(UnmanagedType.I1)] bool isDir, out int status);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate bool fm_rename_delegate(IntPtr name_utf8, IntPtr newName_utf8, out int status);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void start_copy_local_delegate(IntPtr session_utf8, IntPtr src_utf8, IntPtr dst_utf8, int segmentSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void start_put_file_delegate(IntPtr session_utf8, IntPtr dst_utf8, int segmentSize, long size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void start_get_file_delegate(IntPtr session_utf8, IntPtr src_utf8, int segmentSize);

        /// <summary>
        /// Returns the number of bytes read and, through bufferOut, a native buffer that Read
        /// copies and then releases with libc free.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int read_delegate(IntPtr file_utf8, long offset, int size, out IntPtr bufferOut);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long write_delegate(IntPtr file_utf8, long offset, IntPtr segment, int length);

        /// <summary>
        /// Takes the incoming segment and its length plus the compression algorithm as a byte. It
        /// returns the next offset and an optional output buffer, and a nonzero return value means
        /// failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int process_segment_delegate(IntPtr session_utf8, long offset, IntPtr segment, int seg_len, byte compression, out long newOffset, out IntPtr outSegment, out int outLen);

        /// <summary>
        /// Returns a struct by value; its layout must match NativeCommitResult exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate NativeCommitResult commit_delegate(IntPtr session_utf8, long offset, IntPtr md5, int md5_len);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr resume_delegate(IntPtr session_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void abort_delegate(IntPtr session_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void cleanup_delegate(IntPtr session_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate byte get_supported_compression_algorithm_delegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr compression_resume_delegate(IntPtr session_utf8);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void disconnect_client_delegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void fm_free_drives_delegate(IntPtr drives);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void fm_free_records_delegate(IntPtr records);

        // ---------- Resolved delegate instances (lazy) ----------
        private static fm_free_drives_delegate? s_freeDrives;
        /// <summary>
        /// Each Ensure* or Free* helper fills its field through ??= on first use, so exports that
        /// are never called are never looked up. There is no lock: two threads may both resolve the
        /// same export, each gets a delegate for the same function pointer, and the last store
        /// stays.
        /// </summary>
        private static fm_free_records_delegate? s_freeRecords;
        private static get_system_drive_delegate? s_getSystemDrive;
        private static check_access_delegate? s_checkAccess;
        private static check_if_size_available_delegate? s_checkSize;
        private static get_disk_free_space_delegate? s_getDisk;
        private static get_parent_delegate? s_getParent;
        private static list_delegate? s_list;
        private static exists_delegate? s_exists;
        private static get_size_delegate? s_getSize;
        private static get_directory_size_delegate? s_getDirSize;
        private static create_delegate? s_create;
        private static delete_delegate? s_delete;
        private static fm_rename_delegate? s_rename;
        private static start_copy_local_delegate? s_startCopyLocal;
        private static start_put_file_delegate? s_startPut;
        private static start_get_file_delegate? s_startGet;
        private static read_delegate? s_read;
        private static write_delegate? s_write;
        private static process_segment_delegate? s_processSegment;
        private static commit_delegate? s_commit;
        private static resume_delegate? s_resume;
        private static abort_delegate? s_abort;
        private static cleanup_delegate? s_cleanup;
        private static get_supported_compression_algorithm_delegate? s_getAlgo;
        private static compression_resume_delegate? s_compressResume;
        private static disconnect_client_delegate? s_disconnectClient;

        /// <summary>
        /// The drive array was allocated by the library, so it is handed back to the library's
        /// fm_free_drives rather than to libc free.
        /// </summary>
        private static void FreeNativeDrives(IntPtr ptr)
        {
            s_freeDrives ??= Marshal.GetDelegateForFunctionPointer<fm_free_drives_delegate>(GetNative("fm_free_drives"));
            s_freeDrives(ptr);
        }

        private static void FreeNativeRecords(IntPtr ptr)
        {
            s_freeRecords ??= Marshal.GetDelegateForFunctionPointer<fm_free_records_delegate>(GetNative("fm_free_records"));
            s_freeRecords(ptr);
        }

        private static get_system_drive_delegate EnsureGetSystemDrive() =>
            s_getSystemDrive ??= Marshal.GetDelegateForFunctionPointer<get_system_drive_delegate>(GetNative("fm_get_system_drive"));

        private static check_access_delegate EnsureCheckAccess() =>
            s_checkAccess ??= Marshal.GetDelegateForFunctionPointer<check_access_delegate>(GetNative("fm_check_access"));

        private static check_if_size_available_delegate EnsureCheckSize() =>
            s_checkSize ??= Marshal.GetDelegateForFunctionPointer<check_if_size_available_delegate>(GetNative("fm_check_if_size_available"));

        private static get_disk_free_space_delegate EnsureGetDisk() =>
            s_getDisk ??= Marshal.GetDelegateForFunctionPointer<get_disk_free_space_delegate>(GetNative("fm_get_disk_free_space"));

        private static get_parent_delegate EnsureGetParent() =>
            s_getParent ??= Marshal.GetDelegateForFunctionPointer<get_parent_delegate>(GetNative("fm_get_parent"));

        private static list_delegate EnsureList() =>
            s_list ??= Marshal.GetDelegateForFunctionPointer<list_delegate>(GetNative("fm_list"));

        private static exists_delegate EnsureExists() =>
            s_exists ??= Marshal.GetDelegateForFunctionPointer<exists_delegate>(GetNative("fm_exists"));

        private static get_size_delegate EnsureGetSize() =>
            s_getSize ??= Marshal.GetDelegateForFunctionPointer<get_size_delegate>(GetNative("fm_get_size"));

        private static get_directory_size_delegate EnsureGetDirSize() =>
            s_getDirSize ??= Marshal.GetDelegateForFunctionPointer<get_directory_size_delegate>(GetNative("fm_get_directory_size"));

        private static create_delegate EnsureCreate() =>
            s_create ??= Marshal.GetDelegateForFunctionPointer<create_delegate>(GetNative("fm_create"));

        private static delete_delegate EnsureDelete() =>
            s_delete ??= Marshal.GetDelegateForFunctionPointer<delete_delegate>(GetNative("fm_delete"));

        private static fm_rename_delegate EnsureRename() =>
            s_rename ??= Marshal.GetDelegateForFunctionPointer<fm_rename_delegate>(GetNative("fm_rename"));

        private static start_copy_local_delegate EnsureStartCopyLocal() =>
            s_startCopyLocal ??= Marshal.GetDelegateForFunctionPointer<start_copy_local_delegate>(GetNative("fm_start_copy_local"));

        private static start_put_file_delegate EnsureStartPut() =>
            s_startPut ??= Marshal.GetDelegateForFunctionPointer<start_put_file_delegate>(GetNative("fm_start_put_file"));

        private static start_get_file_delegate EnsureStartGet() =>
            s_startGet ??= Marshal.GetDelegateForFunctionPointer<start_get_file_delegate>(GetNative("fm_start_get_file"));

        private static read_delegate EnsureRead() =>
            s_read ??= Marshal.GetDelegateForFunctionPointer<read_delegate>(GetNative("fm_read"));

        private static write_delegate EnsureWrite() =>
            s_write ??= Marshal.GetDelegateForFunctionPointer<write_delegate>(GetNative("fm_write"));

        private static process_segment_delegate EnsureProcessSegment() =>
            s_processSegment ??= Marshal.GetDelegateForFunctionPointer<process_segment_delegate>(GetNative("fm_process_segment"));

        private static commit_delegate EnsureCommit() =>
            s_commit ??= Marshal.GetDelegateForFunctionPointer<commit_delegate>(GetNative("fm_commit"));

        private static resume_delegate EnsureResume() =>
            s_resume ??= Marshal.GetDelegateForFunctionPointer<resume_delegate>(GetNative("fm_resume"));

        private static abort_delegate EnsureAbort() =>
            s_abort ??= Marshal.GetDelegateForFunctionPointer<abort_delegate>(GetNative("fm_abort"));

        private static cleanup_delegate EnsureCleanup() =>
            s_cleanup ??= Marshal.GetDelegateForFunctionPointer<cleanup_delegate>(GetNative("fm_cleanup"));

        private static get_supported_compression_algorithm_delegate EnsureGetAlgo() =>
            s_getAlgo ??= Marshal.GetDelegateForFunctionPointer<get_supported_compression_algorithm_delegate>(GetNative("fm_get_supported_compression_algorithm"));

        private static compression_resume_delegate EnsureCompressResume() =>
            s_compressResume ??= Marshal.GetDelegateForFunctionPointer<compression_resume_delegate>(GetNative("fm_compression_resume"));

        private static disconnect_client_delegate EnsureDisconnectClient() =>
            s_disconnectClient ??= Marshal.GetDelegateForFunctionPointer<disconnect_client_delegate>(GetNative("fm_disconnect_client"));

        // ---------- Public API ----------

        public IEnumerable<BearerMessages.SystemDrive> GetSystemDrive()
        {
            Logger.LogWarning("IpcFileManagerHelper", "GetSystemDrive", $"ENTRY");
            try
            {
                IntPtr arr; int cnt;
                // rc 0 means success; any other value is logged and thrown as
                // InvalidOperationException.
                int rc = EnsureGetSystemDrive()(out arr, out cnt);
                Logger.LogWarning("IpcFileManagerHelper", "GetSystemDrive", $"Native call returned rc={rc}, count={cnt}");
                if (rc != 0)
                {
                    Logger.LogError("IpcFileManagerHelper", "GetSystemDrive", $"get_system_drive failed with rc={rc}");
                    throw new InvalidOperationException("get_system_drive failed");
                }

                var list = new List<BearerMessages.SystemDrive>(cnt);
                try
                {
                    // Record i starts at arr + i * size. If Marshal.SizeOf gives 336, drive 2
                    // starts at arr + 672. The finally returns the array to the library after all
                    // records are copied, or when PtrToStructure throws part way through.
                    var size = Marshal.SizeOf(typeof(NativeSystemDrive));
                    for (int i = 0; i < cnt; ++i)
                    {
                        var ip = new IntPtr(arr.ToInt64() + i * size);
                        var item = (NativeSystemDrive)Marshal.PtrToStructure(ip, typeof(NativeSystemDrive));
                        list.Add(new BearerMessages.SystemDrive
                        {
                            DriveName = item.drive_name,
                            FileSystem = item.file_system,
                            TotalSize = (long)item.total_size,
                            UsedSize = (long)item.used_size
                        });
                        Logger.LogWarning("IpcFileManagerHelper", "GetSystemDrive", $"Drive {i}: {item.drive_name} ({item.file_system})");
                    }
                    Logger.LogWarning("IpcFileManagerHelper", "GetSystemDrive", $"EXIT returning {list.Count} drives");
                    return list;
                }
                finally { if (arr != IntPtr.Zero) FreeNativeDrives(arr); }
            }
            catch (Exception ex)
            {
                // Every failure is logged here and rethrown unchanged, so callers see the original
                // exception type.
                Logger.LogError("IpcFileManagerHelper", "GetSystemDrive", ex);
                throw;
            }
        }

        public bool CheckAccess(string folderPath)
        {
            Logger.LogWarning("IpcFileManagerHelper", "CheckAccess", $"ENTRY path={folderPath}");
            try
            {
                var fn = EnsureCheckAccess();
                int len;
                // A null folderPath is passed as a zero pointer; the block is freed whether or not
                // the native call throws.
                var p = ToUtf8(folderPath, out len);
                try { 
                    var result = fn(p);
                    Logger.LogWarning("IpcFileManagerHelper", "CheckAccess", $"EXIT returning {result}");
                    return result;
                }
                finally { Marshal.FreeHGlobal(p); }
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "CheckAccess", ex);
                throw;
            }
        }

        public bool CheckIfSizeAvailable(string directoryName, ulong fileSize)
        {
            // Asks the native side whether fileSize bytes fit under directoryName, and returns its
            // answer unchanged.
            Logger.LogWarning("IpcFileManagerHelper", "CheckIfSizeAvailable", $"ENTRY dir={directoryName}, size={fileSize}");
            var fn = EnsureCheckSize();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(directoryName, out len);
                var result = fn(p, fileSize);
                Logger.LogWarning("IpcFileManagerHelper", "CheckIfSizeAvailable", $"EXIT returning {result}");
                return result;
            }
            finally
            {
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Native counterpart of GetDiskFreeSpace, static and spelled as it stands. The three out
        /// values are copied from the result even when success is false, and only the success flag
        /// is returned.
        /// </summary>
        public static bool GetDiskFreeSapce(string parentName, out ulong FreeBytesAvailable, out ulong TotalBytes, out ulong TotalFreeBytes)
        {
            Logger.LogWarning("IpcFileManagerHelper", "GetDiskFreeSapce", $"ENTRY parent={parentName}");
            var fn = EnsureGetDisk();
            int len;
            var p = ToUtf8(parentName, out len);
            try
            {
                var r = fn(p);
                FreeBytesAvailable = r.free_bytes_available;
                TotalBytes = r.total_bytes;
                TotalFreeBytes = r.total_free_bytes;
                Logger.LogWarning("IpcFileManagerHelper", "GetDiskFreeSapce", $"EXIT free={FreeBytesAvailable}, total={TotalBytes}, totalFree={TotalFreeBytes}");
                return r.success;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }

        }

        /// <summary>
        /// Returns null when the native call returns a zero pointer; otherwise returns the decoded
        /// UTF-8 string.
        /// </summary>
        public string GetParent(string path)
        {
            Logger.LogWarning("IpcFileManagerHelper", "GetParent", $"ENTRY path={path}");
            var fn = EnsureGetParent();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(path, out len);
                var r = fn(p);
                var result = FromUtf8(r);
                Logger.LogWarning("IpcFileManagerHelper", "GetParent", $"EXIT returning {result}");
                return result;
            }
            finally
            {
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        public List<BearerMessages._File> List(string path)
        {
            Logger.LogWarning("IpcFileManagerHelper", "List", $"ENTRY path={path}");
            try
            {
                var fn = EnsureList();
                int len; var p = ToUtf8(path, out len);
                try
                {
                    IntPtr recordsPtr; int cnt;
                    // The nonzero-rc check sits inside the try, so the finally hands whatever
                    // recordsPtr the library returned back to fm_free_records even on failure.
                    int rc = fn(p, out recordsPtr, out cnt);
                    Logger.LogWarning("IpcFileManagerHelper", "List", $"Native call returned rc={rc}, count={cnt}");
                    try
                    {
                        if (rc != 0)
                        {
                            Logger.LogError("IpcFileManagerHelper", "List", $"list failed with rc={rc}");
                            throw new InvalidOperationException("list failed");
                        }
                        var list = new List<BearerMessages._File>(cnt);
                        var size = Marshal.SizeOf(typeof(NativeFileRecord));
                        // Each record is read at recordsPtr + i *
                        // Marshal.SizeOf(NativeFileRecord). The list is then sorted
                        // ordinal-ignore-case, so "alpha" comes before "Zeta", where a plain
                        // ordinal sort would put "Zeta" first.
                        for (int i = 0; i < cnt; ++i)
                        {
                            var ip = new IntPtr(recordsPtr.ToInt64() + i * size);
                            var rec = (NativeFileRecord)Marshal.PtrToStructure(ip, typeof(NativeFileRecord));
                            list.Add(new BearerMessages._File
                            {
                                Name = rec.name,
                                Size = rec.size,
                                FileType = (rec.file_type == 1) ? BearerMessages.FileTypeEnum.DIRECTORY : BearerMessages.FileTypeEnum.FILE,
                                CreateTime = DateTimeOffset.FromUnixTimeSeconds(rec.create_time_unix_sec).UtcDateTime,
                                LastModifiedTime = DateTimeOffset.FromUnixTimeSeconds(rec.last_write_unix_sec).UtcDateTime
                            });
                        }
                        // Sort by name to ensure consistent ordering
                        list.Sort((a, b) => string.Compare(a.Name, b.Name, System.StringComparison.OrdinalIgnoreCase));
                        Logger.LogWarning("IpcFileManagerHelper", "List", $"EXIT returning {list.Count} sorted items");
                        return list;
                    }
                    finally { if (recordsPtr != IntPtr.Zero) FreeNativeRecords(recordsPtr); }
                }
                finally { Marshal.FreeHGlobal(p); }
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "List", ex);
                throw;
            }
        }

        /// <summary>
        /// A null names array is treated as empty. Each name becomes its own UTF-8 block, and a
        /// null entry becomes a zero pointer. The pointers are then written into one unmanaged
        /// array: with two names on a 64-bit process the array is 16 bytes, with entries at offsets
        /// 0 and 8.
        /// </summary>
        public bool Exists(bool isDirectory, params string[] names)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Exists", $"ENTRY isDir={isDirectory}, nameCount={names?.Length ?? 0}");
            names ??= Array.Empty<string>();
            int n = names.Length;
            // Allocate array of IntPtr for names
            IntPtr[] ptrs = new IntPtr[n];
            IntPtr arrPtr = IntPtr.Zero;
            var fn = EnsureExists();
            try

            {
                for (int i = 0; i < n; ++i)
                {
                    ptrs[i] = ToUtf8(names[i], out _);
                }
                int ptrSize = IntPtr.Size;
                arrPtr = Marshal.AllocHGlobal(n * ptrSize);
                for (int i = 0; i < n; ++i)
                {
                    Marshal.WriteIntPtr(arrPtr, i * ptrSize, ptrs[i]);
                }
                var result = fn(isDirectory, arrPtr, n);
                Logger.LogWarning("IpcFileManagerHelper", "Exists", $"EXIT returning {result}");
                return result;
            }
            finally
            {
                // The array of pointers is freed first and each string block after, whether the
                // native call returned or threw.
                if (arrPtr != IntPtr.Zero) Marshal.FreeHGlobal(arrPtr);
                foreach (var p in ptrs) { if (p != IntPtr.Zero) Marshal.FreeHGlobal(p); }
            }
        }

        /// <summary>
        /// The native long is passed through unchanged; this code gives no special meaning to
        /// negative values.
        /// </summary>
        public long GetSize(string name)
        {
            Logger.LogWarning("IpcFileManagerHelper", "GetSize", $"ENTRY name={name}");
            var fn = EnsureGetSize();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(name, out len);
                var result = fn(p);
                Logger.LogWarning("IpcFileManagerHelper", "GetSize", $"EXIT returning {result}");
                return result;
            }
            finally
            {
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// The path is directory.FullName, so a relative DirectoryInfo is resolved against the
        /// current directory before it reaches the native side.
        /// </summary>
        public long GetDirectorySize(DirectoryInfo directory)
        {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            Logger.LogWarning("IpcFileManagerHelper", "GetDirectorySize", $"ENTRY dir={directory.FullName}");
            var fn = EnsureGetDirSize();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(directory.FullName, out len);
                var result = fn(p);
                Logger.LogWarning("IpcFileManagerHelper", "GetDirectorySize", $"EXIT returning {result}");
                return result;
            }
            finally
            {
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// The native status int is cast straight to FileOperationStatus, even when result is true.
        /// Rename instead maps its failures through MapNativeStatusToCommandResponse.
        /// </summary>
        public bool Create(string name, bool isDirectory, out BearerMessages.FileOperationStatus createStatus)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Create", $"ENTRY name={name}, isDir={isDirectory}");
            var fn = EnsureCreate();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(name, out len);
                int status;
                bool result = fn(p, isDirectory, out status);
                createStatus = (BearerMessages.FileOperationStatus)status;
                Logger.LogWarning("IpcFileManagerHelper", "Create", $"EXIT returning {result}, status={status}");
                return result;
            }
            finally
            {
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Same direct cast of the native status as Create. CleanupStaleFile calls this with
        /// isDirectory false and ignores both the result and the status.
        /// </summary>
        public bool Delete(string filePath, bool isDirectory, out BearerMessages.FileOperationStatus deleteStatus)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Delete", $"ENTRY path={filePath}, isDir={isDirectory}");
            var fn = EnsureDelete();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(filePath, out len);
                int status;
                bool result = fn(p, isDirectory, out status);
                deleteStatus = (BearerMessages.FileOperationStatus)status;
                Logger.LogWarning("IpcFileManagerHelper", "Delete", $"EXIT returning {result}, status={status}");
                return result;
            }
            finally
            {
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// Rename reports Success whenever the native call returns true. Otherwise its native code
        /// goes through MapNativeStatusToCommandResponse: a native 1, for example, becomes
        /// FileNotFound. The log line shows the raw native code, not the mapped one.
        /// </summary>
        public bool Rename(string name, string newName, out BearerMessages.FileOperationStatus status)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Rename", $"ENTRY oldName={name}, newName={newName}");
            var fn = EnsureRename();
            IntPtr p1 = IntPtr.Zero;
            IntPtr p2 = IntPtr.Zero;
            try
            {
                int len;
                p1 = ToUtf8(name, out len);
                p2 = ToUtf8(newName, out len);
                int nativeStatus;
                bool result = fn(p1, p2, out nativeStatus);
                status = result ? BearerMessages.FileOperationStatus.Success : MapNativeStatusToCommandResponse(nativeStatus);
                Logger.LogWarning("IpcFileManagerHelper", "Rename", $"EXIT returning {result}, status={nativeStatus}");
                return result;
            }
            finally
            {
                if (p1 != IntPtr.Zero) Marshal.FreeHGlobal(p1);
                if (p2 != IntPtr.Zero) Marshal.FreeHGlobal(p2);
            }
        }

        /// <summary>
        /// The order is fixed: check arguments, register the session with the native side, clear
        /// the temp path, copy segment by segment, then post success. Any exception goes through
        /// HandleCopyLocalException and is then rethrown to the caller.
        /// </summary>
        public void StartCopyLocal(string sessionId, string source, string destination, int segmentSize)
        {
            Logger.LogWarning("IpcFileManagerHelper", "StartCopyLocal", $"ENTRY sessionId={sessionId}, src={source}, dst={destination}, segSize={segmentSize}");
            try
            {
                ValidateCopyLocalParameters(source, destination);

                // A segmentSize of 0 or below falls back to 256 * 1024 = 262144 bytes per segment.
                int chunkSize = segmentSize > 0 ? segmentSize : 256 * 1024;

                InitializeNativeCopySession(sessionId, source, destination, chunkSize);

                // Data is written to destination + ".tmp", so "/data/a.bin" is copied into
                // "/data/a.bin.tmp". Whatever is already at that path is deleted first.
                string tempPath = destination + ".tmp";
                CleanupStaleFile(tempPath);

                long totalBytes = ExecuteCopyLoop(sessionId, source, tempPath, chunkSize);

                Logger.LogWarning("IpcFileManagerHelper", "StartCopyLocal", $"EXIT copy completed, bytes={totalBytes}");

                SendCopyLocalSuccess(sessionId, source, destination);
            }
            catch (Exception ex)
            {
                HandleCopyLocalException(sessionId, source, destination, ex);
                throw;
            }
        }

        /// <summary>
        /// Whitespace-only paths fail like empty ones. The comparison ignores case, so "C:\A.txt"
        /// and "c:\a.txt" are rejected as the same path.
        /// </summary>
        private static void ValidateCopyLocalParameters(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentException("Source and destination must be provided");
            }

            if (string.Equals(source, destination, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Source and destination cannot be the same");
            }
        }

        /// <summary>
        /// Opens the native copy session before any data moves. The three UTF-8 blocks are freed
        /// together in the finally, whether or not the call succeeds.
        /// </summary>
        private static void InitializeNativeCopySession(string sessionId, string source, string destination, int chunkSize)
        {
            var fn = EnsureStartCopyLocal();
            IntPtr p1 = IntPtr.Zero;
            IntPtr p2 = IntPtr.Zero;
            IntPtr p3 = IntPtr.Zero;
            try
            {
                int len;
                p1 = ToUtf8(sessionId, out len);
                p2 = ToUtf8(source, out len);
                p3 = ToUtf8(destination, out len);
                fn(p1, p2, p3, chunkSize);
                Logger.LogWarning("IpcFileManagerHelper", "StartCopyLocal", "IPC session created in C server");
            }
            finally
            {
                if (p1 != IntPtr.Zero) Marshal.FreeHGlobal(p1);
                if (p2 != IntPtr.Zero) Marshal.FreeHGlobal(p2);
                if (p3 != IntPtr.Zero) Marshal.FreeHGlobal(p3);
            }
        }

        /// <summary>
        /// Both exceptions and a false result from Delete are ignored, so a temp path that does not
        /// exist lets the copy go on.
        /// </summary>
        private void CleanupStaleFile(string path)
        {
            try
            {
                Delete(path, false, out _);
            }
            catch { /* ignore if file doesn't exist */ }
        }

        /// <summary>
        /// With a chunk size of 262144 and a 600000-byte source, reads happen at offsets 0, 262144
        /// and 524288, returning 262144, 262144 and 75856 bytes; the read at 600000 comes back
        /// empty and ends the loop. written and totalCopied always hold the same value.
        /// </summary>
        private long ExecuteCopyLoop(string sessionId, string source, string destination, int chunkSize)
        {
            long written = 0L;
            long totalCopied = 0L;

            while (true)
            {
                byte[] segment = Read(source, written, chunkSize);
                if (segment == null || segment.Length == 0) break;

                long wroteNow = Write(destination, written, segment);
                // Write returns 0 when it catches its own exception, so a failed write surfaces
                // here as, for example, "wrote 0 of 262144", and the loop stops.
                if (wroteNow != segment.Length)
                {
                    throw new IOException($"Short write at offset {written}: wrote {wroteNow} of {segment.Length}");
                }

                written += wroteNow;
                totalCopied += wroteNow;

                SendCopyProgress(sessionId, written);
            }

            return totalCopied;
        }

        /// <summary>
        /// Posts without waiting. Offset is the running byte count after each segment, always
        /// non-negative, and Status is always Success.
        /// </summary>
        private void SendCopyProgress(string sessionId, long offset)
        {
            if (fmManager == null) return;

            BearerMessages.FileCopyStatusPost post = new BearerMessages.FileCopyStatusPost
            {
                SessionID = sessionId,
                Status = BearerMessages.FileOperationStatus.Success,
                Offset = offset
            };
            _ = fmManager.SendAsync(post).SuppressContextFlow();
        }

        /// <summary>
        /// Offset -1 marks the final post, which tells it apart from progress posts that carry the
        /// running offset. The audit text is built from the localized "Copy_To" and "Success"
        /// strings.
        /// </summary>
        private void SendCopyLocalSuccess(string sessionId, string source, string destination)
        {
            if (fmManager == null) return;

            BearerMessages.FileCopyStatusPost post = new BearerMessages.FileCopyStatusPost
            {
                SessionID = sessionId,
                Status = BearerMessages.FileOperationStatus.Success,
                Offset = -1
            };
            _ = fmManager.SendAsync(post).SuppressContextFlow();
            fmManager.SaveFileManagerAuditLogs(VeltaLio.Diagnostics.Audit.FileManagerEvent.Session,
                $"[{source}] {VeltaLio.Application.Localization.InternationalizationManager.Instance.GetPropertyValue("Copy_To")} [{destination}] {VeltaLio.Application.Localization.InternationalizationManager.Instance.GetPropertyValue("Success")}");
        }

        /// <summary>
        /// Posts GeneralError with the exception message and a "Failed" audit entry, then releases
        /// the native session through Cleanup before logging. StartCopyLocal rethrows afterwards.
        /// </summary>
        private void HandleCopyLocalException(string sessionId, string source, string destination, Exception ex)
        {
            if (fmManager != null)
            {
                BearerMessages.FileCopyStatusPost post = new BearerMessages.FileCopyStatusPost
                {
                    SessionID = sessionId,
                    Status = BearerMessages.FileOperationStatus.GeneralError,
                    Message = ex.Message
                };
                _ = fmManager.SendAsync(post).SuppressContextFlow();
                fmManager.SaveFileManagerAuditLogs(VeltaLio.Diagnostics.Audit.FileManagerEvent.Session,
                    $"[{source}] {VeltaLio.Application.Localization.InternationalizationManager.Instance.GetPropertyValue("Copy_To")} [{destination}] {VeltaLio.Application.Localization.InternationalizationManager.Instance.GetPropertyValue("Failed")}");
            }

            Cleanup(sessionId);
            Logger.LogError("IpcFileManagerHelper", "StartCopyLocal", ex);
        }

        /// <summary>
        /// The nested try blocks free each UTF-8 block even when the next allocation or the native
        /// call throws. segmentSize and size are passed through unchecked.
        /// </summary>
        public void StartPutFile(string sessionId, string destination, int segmentSize, long size)
        {
            Logger.LogWarning("IpcFileManagerHelper", "StartPutFile", $"ENTRY sessionId={sessionId}, dst={destination}, segSize={segmentSize}, size={size}");
            try
            {
                var fn = EnsureStartPut();
                IntPtr p1, p2;
                int len;
                p1 = ToUtf8(sessionId, out len);
                try
                {
                    p2 = ToUtf8(destination, out len);
                    try
                    {
                        fn(p1, p2, segmentSize, size);
                        Logger.LogWarning("IpcFileManagerHelper", "StartPutFile", "EXIT put started");
                    }
                    finally { Marshal.FreeHGlobal(p2); }
                }
                finally { Marshal.FreeHGlobal(p1); }
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "StartPutFile", ex);
                throw;
            }
        }

        /// <summary>
        /// Same nested allocate-and-free pattern as StartPutFile; segmentSize is passed unchecked,
        /// so 0 is not replaced by any default here.
        /// </summary>
        public void StartGetFile(string sessionId, string source, int segmentSize)
        {
            Logger.LogWarning("IpcFileManagerHelper", "StartGetFile", $"ENTRY sessionId={sessionId}, src={source}, segSize={segmentSize}");
            try
            {
                var fn = EnsureStartGet();
                IntPtr p1, p2;
                int len;
                p1 = ToUtf8(sessionId, out len);
                try
                {
                    p2 = ToUtf8(source, out len);
                    try
                    {
                        fn(p1, p2, segmentSize);
                        Logger.LogWarning("IpcFileManagerHelper", "StartGetFile", "EXIT get started");
                    }
                    finally { Marshal.FreeHGlobal(p2); }
                }
                finally { Marshal.FreeHGlobal(p1); }
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "StartGetFile", ex);
                throw;
            }
        }

        public byte[] Read(string fileName, long offset, int size)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Read", $"ENTRY file={fileName}, offset={offset}, size={size}");
            try
            {
                var fn = EnsureRead();
                IntPtr p;
                int len;
                p = ToUtf8(fileName, out len);
                try
                {
                    IntPtr bufferPtr;
                    int readBytes = fn(p, offset, size, out bufferPtr);
                    Logger.LogWarning("IpcFileManagerHelper", "Read", 
                        $"Native read returned {readBytes} bytes, buffer={bufferPtr}");
                    // A zero or negative count both give an empty array, so callers cannot tell
                    // end of file from a native error; ExecuteCopyLoop stops on either.
                    if (readBytes <= 0)
                    {
                        Logger.LogWarning("IpcFileManagerHelper", "Read", $"EXIT returning empty array (EOF)");
                        return Array.Empty<byte>();
                    }
                    byte[] buf = new byte[readBytes];
                    // The native buffer is copied into managed memory first and only then released
                    // with libc free.
                    Marshal.Copy(bufferPtr, buf, 0, readBytes);
                    FreeNativeBuffer(bufferPtr);
                    Logger.LogWarning("IpcFileManagerHelper", "Read", 
                        $"EXIT returning {readBytes} bytes");
                    return buf;
                }
                finally { Marshal.FreeHGlobal(p); }
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "Read", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns -1 for a null or empty segment without calling the native side, 0 when an
        /// exception is caught (logged, not rethrown), and otherwise the native return value.
        /// </summary>
        public long Write(string fileName, long offset, byte[] segment)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Write", $"ENTRY file={fileName}, offset={offset}, segLen={segment?.Length ?? 0}");
            try
            {
                if (segment == null || segment.Length == 0)
                {
                    Logger.LogWarning("IpcFileManagerHelper", "Write", $"EXIT returning -1 (empty segment)");
                    return -1;
                }

                var fn = EnsureWrite();
                int len; IntPtr p = ToUtf8(fileName, out len);
                try
                {
                    IntPtr segPtr = Marshal.AllocHGlobal(segment.Length);
                    try
                    {
                        Marshal.Copy(segment, 0, segPtr, segment.Length);
                        long result = fn(p, offset, segPtr, segment.Length);
                        Logger.LogWarning("IpcFileManagerHelper", "Write", $"Native write returned {result}");
                        Logger.LogWarning("IpcFileManagerHelper", "Write", $"EXIT returning {result}");
                        return result;
                    }
                    finally { Marshal.FreeHGlobal(segPtr); }
                }
                finally { Marshal.FreeHGlobal(p); }
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "Write", ex);
                return 0;
            }
        }

        /// <summary>
        /// Copies the segment to unmanaged memory and has the native session process it at offset.
        /// It writes the new offset, and any output bytes, into res. On failure it posts an error,
        /// cleans up the session and rethrows.
        /// </summary>
        public void ProcessSegment(BearerMessages.FileSegmentResponse res, string sessionId, long offset, byte[] segment, VeltaLio.Tools.Messages.CompressionAlgorithm compressionAlgorithm)
        {
            Logger.LogWarning("IpcFileManagerHelper", "ProcessSegment", $"ENTRY sessionId={sessionId}, offset={offset}, segLen={segment?.Length ?? 0}, compression={compressionAlgorithm}");
            try
            {
                var fn = EnsureProcessSegment();
                int len; IntPtr sid = ToUtf8(sessionId, out len);
                try
                {
                    int seglen = segment?.Length ?? 0;
                    IntPtr segPtr = IntPtr.Zero;
                    // A null or empty segment is sent as a zero pointer with length 0, and nothing
                    // is freed for it afterwards.
                    if (seglen > 0)
                    {
                        segPtr = Marshal.AllocHGlobal(seglen);
                        Marshal.Copy(segment, 0, segPtr, seglen);
                    }
                    try
                    {
                        long newOffset;
                        IntPtr outSeg;
                        int outLen;
                        int rc = fn(sid, offset, segPtr, seglen, (byte)compressionAlgorithm, out newOffset, out outSeg, out outLen);
                        Logger.LogWarning("IpcFileManagerHelper", "ProcessSegment", $"Native call returned rc={rc}, newOffset={newOffset} (0x{newOffset:X}), outLen={outLen}, outSeg={outSeg} (0x{outSeg.ToInt64():X})");
                        if (rc != 0)
                        {
                            Logger.LogError("IpcFileManagerHelper", "ProcessSegment", $"process_segment failed with rc={rc}");
                            throw new InvalidOperationException("process_segment failed");
                        }
                        // res.Offset is set on every successful call. res.Segment is replaced only
                        // when the native side returns a non-empty buffer, and is left untouched
                        // otherwise.
                        res.Offset = newOffset;
                        Logger.LogWarning("IpcFileManagerHelper", "ProcessSegment", $"After assignment: res.Offset={res.Offset}");
                        if (outLen > 0 && outSeg != IntPtr.Zero)
                        {
                            byte[] buf = new byte[outLen];
                            Marshal.Copy(outSeg, buf, 0, outLen);
                            res.Segment = buf;
                            FreeNativeBuffer(outSeg);
                            Logger.LogWarning("IpcFileManagerHelper", "ProcessSegment", $"Copied and freed output buffer, {outLen} bytes");
                        }
                        Logger.LogWarning("IpcFileManagerHelper", "ProcessSegment", $"EXIT rc={rc}, final res.Offset={res.Offset}");
                    }
                    finally { if (segPtr != IntPtr.Zero) Marshal.FreeHGlobal(segPtr); }
                }
                finally { Marshal.FreeHGlobal(sid); }
            }
            catch (Exception ex)
            {
                // Both native failures (nonzero rc) and marshaling exceptions arrive here. The
                // post uses Offset -1 with GeneralError, and the native session is cleaned up
                // before the rethrow.
                Logger.LogError("IpcFileManagerHelper", "ProcessSegment", ex);
                if (fmManager != null)
                {
                    _ = fmManager.SendAsync(new BearerMessages.FileCopyStatusPost
                    {
                        SessionID = sessionId,
                        Status = BearerMessages.FileOperationStatus.GeneralError,
                        Message = ex.Message,
                        Offset = -1
                    }).SuppressContextFlow();
                
                }
                Cleanup(sessionId);
                throw;
            }
        }

        /// <summary>
        /// Rename and Commit call this only after the native call reports failure, so a native
        /// status of 0 never comes from them; if it did, it would fall to the default and become
        /// GeneralError.
        /// </summary>
        private static BearerMessages.FileOperationStatus MapNativeStatusToCommandResponse(int nativeStatus)
        {
            switch (nativeStatus)
            {
                // Native codes 1 to 3 and 5 map to specific statuses. Code 4 and any unknown
                // value become GeneralError.
                case 1: // NOT_FOUND
                    return BearerMessages.FileOperationStatus.FileNotFound;
                case 2: // DIR_AVAIL
                    return BearerMessages.FileOperationStatus.DirAvail;
                case 3:
                    return BearerMessages.FileOperationStatus.DirQuotaExceeded;
                case 4:
                    return BearerMessages.FileOperationStatus.GeneralError;
                case 5: // MD5 mismatch
                    return BearerMessages.FileOperationStatus.IntegrityCheckFailed;
                default:
                    return BearerMessages.FileOperationStatus.GeneralError;
            }
        }

        public bool Commit(BearerMessages.FileCopyCommitResponse res, string sessionId, long offset, byte[] md5Hash)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Commit", $"ENTRY sessionId={sessionId}, offset={offset}, md5Len={md5Hash?.Length ?? 0}");
            try
            {
                var fn = EnsureCommit();
                int len; IntPtr sid = ToUtf8(sessionId, out len);
                try
                {
                    // The MD5 hash is optional: a null or empty array is sent as a zero pointer
                    // with length 0.
                    int md5len = md5Hash?.Length ?? 0;
                    IntPtr md5Ptr = IntPtr.Zero;
                    if (md5len > 0)
                    {
                        md5Ptr = Marshal.AllocHGlobal(md5len);
                        Marshal.Copy(md5Hash, 0, md5Ptr, md5len);
                    }
                    try
                    {
                        var r = fn(sid, offset, md5Ptr, md5len);
                        Logger.LogWarning("IpcFileManagerHelper", "Commit", $"Native commit returned success={r.success}, status={r.status}, message={FromUtf8(r.message)}");
                        // With success false and status 5, for example, CommandResponse becomes
                        // IntegrityCheckFailed; with success true the status field is ignored.
                        res.CommandResponse = r.success ? BearerMessages.FileOperationStatus.Success : MapNativeStatusToCommandResponse(r.status);
                        if (r.md5 != IntPtr.Zero && r.md5_len > 0)
                        {
                            res.MD5Hash = new byte[r.md5_len];
                            Marshal.Copy(r.md5, res.MD5Hash, 0, r.md5_len);
                        }
                        res.Message = FromUtf8(r.message);
                        Logger.LogWarning("IpcFileManagerHelper", "Commit", $"EXIT returning {r.success} Message: {res.Message}");
                        return r.success;
                    }
                    finally { if (md5Ptr != IntPtr.Zero) Marshal.FreeHGlobal(md5Ptr); }
                }
                finally { Marshal.FreeHGlobal(sid); }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false. res may be partly filled at that
                // point, or not filled at all.
                Logger.LogError("IpcFileManagerHelper", "Commit", ex);
                return false;
            }
        }

        public FileTransferSession Resume(string sessionId)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Resume", $"ENTRY sessionId={sessionId}");
            var fn = EnsureResume();
            IntPtr sid = IntPtr.Zero;
            try
            {
                int len; sid = ToUtf8(sessionId, out len);
                IntPtr r = fn(sid);
                string resultJson = FromUtf8(r);
                // A zero pointer or an empty string both mean there is no session to resume, and
                // the method returns null.
                if (string.IsNullOrEmpty(resultJson))
                {
                    Logger.LogWarning("IpcFileManagerHelper", "Resume", $"EXIT returning null");
                    return null;
                }

                // Members in the JSON that FileTransferSession lacks are ignored, and nulls leave
                // the defaults of the matching properties in place.
                var settings = new Newtonsoft.Json.JsonSerializerSettings()
                {
                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                };
                var session = Newtonsoft.Json.JsonConvert.DeserializeObject<FileTransferSession>(resultJson, settings);
                Logger.LogWarning("IpcFileManagerHelper", "Resume", $"EXIT returning session");
                return session;
            }
            finally
            {
                if (sid != IntPtr.Zero) Marshal.FreeHGlobal(sid);
            }
        }

        public void Abort(string sessionId)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Abort", $"ENTRY sessionId={sessionId}");
            // An empty id throws ArgumentNullException, just as a null one does.
            if (string.IsNullOrEmpty(sessionId)) throw new ArgumentNullException(nameof(sessionId));
            // Cancelling a managed zip only requests the stop, which takes effect at the next
            // check inside StartLocalCompressEx. The native abort below is called for every id,
            // including managed zip ids.
            if (compressions.TryGetValue(sessionId, out var zip)) zip.Abort.Cancel();
            var fn = EnsureAbort();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(sessionId, out len);
                fn(p);
                Logger.LogWarning("IpcFileManagerHelper", "Abort", $"EXIT");
            }
            finally { if (p != IntPtr.Zero) Marshal.FreeHGlobal(p); }
        }

        public void Cleanup(string sessionId)
        {
            Logger.LogWarning("IpcFileManagerHelper", "Cleanup", $"ENTRY sessionId={sessionId}");
            // Releases the native session for sessionId. Both failure paths of the copy and
            // segment calls end here as well.
            var fn = EnsureCleanup();
            IntPtr p = IntPtr.Zero;
            try
            {
                int len; p = ToUtf8(sessionId, out len);
                fn(p);
                Logger.LogWarning("IpcFileManagerHelper", "Cleanup", $"EXIT");
            }
            finally { if (p != IntPtr.Zero) Marshal.FreeHGlobal(p); }
        }

        public VeltaLio.Tools.Messages.CompressionAlgorithm GetSupportedCompressionAlgorithm()
        {
            Logger.LogWarning("IpcFileManagerHelper", "GetSupportedCompressionAlgorithm", $"ENTRY");
            var fn = EnsureGetAlgo();
            byte result = fn();
            // The byte is cast straight to the enum, so a value with no named member passes
            // through as an undefined enum value.
            VeltaLio.Tools.Messages.CompressionAlgorithm algo = (VeltaLio.Tools.Messages.CompressionAlgorithm)result;
            Logger.LogWarning("IpcFileManagerHelper", "GetSupportedCompressionAlgorithm", $"EXIT returning {algo}");
            return algo;
        }

        public void StartLocalCompress(BearerMessages.CompressionRequest compressionRequest, long totalCompressionFileSize, FileManager listener)
        {
            Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompress", $"ENTRY sessionId={compressionRequest.SessionID}, totalSize={totalCompressionFileSize}");
            // Copies only the session id, destination and item list into an extended request, and
            // then runs the same managed zip as StartLocalCompressEx.
            BearerMessages.CompressionExRequest compressionExRequest = new BearerMessages.CompressionExRequest
            {
                SessionID = compressionRequest.SessionID,
                DestinationFileName = compressionRequest.DestinationFileName,
                FilesAndFolderList = compressionRequest.FilesAndFolderList
            };
            StartLocalCompressEx(compressionExRequest, totalCompressionFileSize, listener);
            Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompress", "EXIT");
        }

        public void StartLocalCompressEx(BearerMessages.CompressionExRequest compressionExRequest, long totalCompressionFileSize, FileManager listener)
        {
            Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompressEx", $"ENTRY sessionId={compressionExRequest.SessionID}, totalSize={totalCompressionFileSize}");

            BearerMessages.CompressionPost compressionPost = new BearerMessages.CompressionPost
            {
                SessionID = compressionExRequest.SessionID,
                TotalBytes = totalCompressionFileSize
            };
            var abort = new CancellationTokenSource();
            // The entry is registered before any work starts, so Abort and CompressionResume can
            // find it while the zip runs. The indexer replaces any earlier entry with the same
            // session id.
            compressions[compressionExRequest.SessionID] = (compressionPost, abort);

            try
            {
                // The whole archive is built in memory. leaveOpen true lets disposing the
                // ZipArchive write its central directory without closing the stream. The copy to
                // disk must therefore come after the inner using ends, or the file would lack the
                // directory.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (ZipArchive zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (BearerMessages._File file in compressionExRequest.FilesAndFolderList)
                        {
                            // Cancellation is checked once per top-level item and once more before
                            // the file is written. A large folder that is already being added runs
                            // to its end before an abort is seen.
                            abort.Token.ThrowIfCancellationRequested();
                            string fileFolderName = file.Name;
                            Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompressEx", $"Processing {(file.FileType == BearerMessages.FileTypeEnum.DIRECTORY ? "folder" : "file")}: {fileFolderName}");
                            if (file.FileType == BearerMessages.FileTypeEnum.DIRECTORY)
                            {
                                DirectoryInfo directory = new DirectoryInfo(fileFolderName);
                                // For "/data/logs", directory.Name is "logs", so parentPath is
                                // "/data/" and the folder's files get entry names such as
                                // "logs/a.txt" and "logs/sub/b.txt".
                                string parentPath = fileFolderName.Substring(0, file.Name.Length - directory.Name.Length);
                                CompressDirectory(zipArchive, directory, parentPath);
                                continue;
                            }
                            // The file is read whole into memory, and its entry name is the last
                            // path segment only. Two files with the same name from different
                            // folders therefore give two entries with the same name.
                            byte[] buffer = File.ReadAllBytes(fileFolderName);
                            string[] splits = fileFolderName.Split(new[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
                            string fileName = splits[splits.Length - 1];
                            using (Stream stream = zipArchive.CreateEntry(fileName.Replace('\\', '/')).Open())
                            {
                                using (BinaryWriter bw = new BinaryWriter(stream))
                                {
                                    bw.Write(buffer);
                                }
                            }
                            Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompressEx", $"Added file entry: {fileName.Replace('\\', '/')} ({buffer.Length} bytes)");
                        }
                    }

                    abort.Token.ThrowIfCancellationRequested();
                    // Every '#' in the destination becomes ':' before the file is opened.
                    // FileMode.Create replaces any existing file at that path.
                    using (FileStream out2 = new FileStream(compressionExRequest.DestinationFileName.Replace('#', ':'), FileMode.Create))
                    {
                        memoryStream.Seek(0L, SeekOrigin.Begin);
                        memoryStream.CopyTo(out2);
                    }
                }

                Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompressEx", "Compression complete sessionId=" + compressionPost.SessionID);
                // NoOfBytesProcessed is set to the total the caller supplied, not to a measured
                // count. Status is set after it, so CompressionResume sees COMPRESSION_COMPLETE
                // only once both fields hold their final values.
                compressionPost.NoOfBytesProcessed = totalCompressionFileSize;
                compressionPost.Status = BearerMessages.CompressionOperationStatus.COMPRESSION_COMPLETE;
                if (listener != null)
                {
                    _ = listener.SendAsync(compressionPost).SuppressContextFlow();
                }
                Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompressEx", "EXIT SUCCESS");
            }
            catch (OperationCanceledException)
            {
                // Aborted: no archive is written, and the cancelled status is posted.
                compressionPost.Status = BearerMessages.CompressionOperationStatus.CompressDataCancelled;
                if (listener != null)
                {
                    _ = listener.SendAsync(compressionPost).SuppressContextFlow();
                }
                Logger.LogWarning("IpcFileManagerHelper", "StartLocalCompressEx", "EXIT CANCELLED");
            }
            catch (OutOfMemoryException ex)
            {
                // Unlike cancellation, running out of memory posts MEMORY_EXHAUSTED and then
                // rethrows to the caller.
                compressionPost.Status = BearerMessages.CompressionOperationStatus.MEMORY_EXHAUSTED;
                if (listener != null)
                {
                    _ = listener.SendAsync(compressionPost).SuppressContextFlow();
                }
                Logger.LogError("IpcFileManagerHelper", "StartLocalCompressEx", ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.LogError("IpcFileManagerHelper", "StartLocalCompressEx", ex);
                // Any other failure, such as an unreadable file or destination, posts IO_EXCEPTION
                // and rethrows; the partly built archive is never written.
                compressionPost.Status = BearerMessages.CompressionOperationStatus.IO_EXCEPTION;
                if (listener != null)
                {
                    _ = listener.SendAsync(compressionPost).SuppressContextFlow();
                }
                throw;
            }
        }


        /// <summary>
        /// Adds the files of directory first and then recurses into each subfolder, naming every
        /// entry by its path after parentPath with '/' separators. A folder with no files gets no
        /// entry, so empty folders are absent from the archive.
        /// </summary>
        private void CompressDirectory(ZipArchive zipArchive, DirectoryInfo directory, string parentPath)
        {
            string[] filePaths = directory.GetFiles().Select(f => f.FullName).ToArray();
            foreach (string filePath in filePaths)
            {
                byte[] fileBuffer = File.ReadAllBytes(filePath);
                string entryName = filePath.Substring(parentPath.Length).Replace('\\', '/');
                using (Stream entryStream = zipArchive.CreateEntry(entryName).Open())
                using (BinaryWriter binaryWriter = new BinaryWriter(entryStream))
                {
                    binaryWriter.Write(fileBuffer);
                }
                Logger.LogWarning("IpcFileManagerHelper", "CompressDirectory", $"Added file entry: {entryName} ({fileBuffer.Length} bytes)");
            }
            DirectoryInfo[] directories = directory.GetDirectories();
            foreach (DirectoryInfo nestedDir in directories)
            {
                Logger.LogWarning("IpcFileManagerHelper", "CompressDirectory", $"Descending into folder: {nestedDir.FullName}");
                CompressDirectory(zipArchive, nestedDir, parentPath);
            }
        }

        public Task<FileTransferSession> CompressionResume(string sessionId, FileManager fileManager)
        {
            Logger.LogWarning("IpcFileManagerHelper", "CompressionResume", $"ENTRY sessionId={sessionId}");
            // A zip that runs here resumes while it runs, and once complete posts its completion again; one that
            // failed or was aborted does not resume. Other sessions are the native library's.
            if (compressions.TryGetValue(sessionId, out var zip))
            {
                // For a managed zip, None becomes InProgress and COMPRESSION_COMPLETE becomes
                // Completed; cancelled, memory-exhausted and I/O-failed zips give a null session.
                // The re-posted completion is a new post carrying the stored totals.
                var status = zip.Post.Status;
                if (status == BearerMessages.CompressionOperationStatus.COMPRESSION_COMPLETE)
                    _ = fileManager.SendAsync(new BearerMessages.CompressionPost { SessionID = sessionId, Status = status, TotalBytes = zip.Post.TotalBytes, NoOfBytesProcessed = zip.Post.NoOfBytesProcessed }).SuppressContextFlow();
                return Task.FromResult(status == BearerMessages.CompressionOperationStatus.None || status == BearerMessages.CompressionOperationStatus.COMPRESSION_COMPLETE
                    ? new FileTransferSession { SessionId = sessionId, State = status == BearerMessages.CompressionOperationStatus.None ? TransferState.InProgress : TransferState.Completed } : null);
            }
            var fn = EnsureCompressResume();
            IntPtr sid = IntPtr.Zero;
            try
            {

                int len; sid = ToUtf8(sessionId, out len);
                IntPtr r = fn(sid);
                string resultJson = FromUtf8(r);
                // The task is already complete when returned. Unlike Resume, native JSON here is
                // read with default settings, so members unknown to FileTransferSession are not
                // configured to be ignored.
                FileTransferSession session = string.IsNullOrEmpty(resultJson) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<FileTransferSession>(resultJson);
                Logger.LogWarning("IpcFileManagerHelper", "CompressionResume", $"EXIT returning session");


                return Task.FromResult(session);
            }
            finally
            {
                if (sid != IntPtr.Zero) Marshal.FreeHGlobal(sid);
            }
        }
        /// <summary>
        /// Managed counterpart of GetDiskFreeSapce, using DriveInfo; a name DriveInfo cannot accept
        /// makes its constructor throw, and that exception propagates.
        /// </summary>
        public bool GetDiskFreeSpace(string parentName, out ulong FreeBytesAvailable, out ulong TotalBytes, out ulong TotalFreeBytes)
        {
            Logger.LogWarning("IpcFileManagerHelper", "GetDiskFreeSpace", $"ENTRY parentName={parentName}");
            TotalBytes = 0UL;
            TotalFreeBytes = 0UL;
            FreeBytesAvailable = 0;
            DriveInfo driveInfo = new DriveInfo(parentName);
            TotalFreeBytes = (ulong)driveInfo.TotalFreeSpace;
            FreeBytesAvailable = (ulong)driveInfo.AvailableFreeSpace;
            TotalBytes = (ulong)driveInfo.TotalSize;
            // Success means only that available free space is nonzero: a drive with 0 bytes
            // available returns false even though TotalBytes is filled in.
            bool result = FreeBytesAvailable != 0L;
            Logger.LogWarning("IpcFileManagerHelper", "GetDiskFreeSpace", $"EXIT returning {result}, free={FreeBytesAvailable}, total={TotalBytes}");
            return result;
        }


        /// <summary>
        /// Takes no session id and uses only static state, so it acts on the library-wide client
        /// and not on one helper instance.
        /// </summary>
        public static void DisconnectClient()
        {
            Logger.LogWarning("IpcFileManagerHelper", "DisconnectClient", "ENTRY");
            EnsureDisconnectClient()();
            Logger.LogWarning("IpcFileManagerHelper", "DisconnectClient", "EXIT");
        }


        public void Dispose()
        {
            Logger.LogWarning("IpcFileManagerHelper", "Dispose", "ENTRY");
            Dispose(true);
            Logger.LogWarning("IpcFileManagerHelper", "Dispose", "EXIT");
            // The GC.SuppressFinalize call runs after the disconnect; if DisconnectClient throws,
            // it is skipped along with the exit log.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls return here, so the native disconnect runs at most once per instance.
            if (_disposed)
            {
                return;
            }


            DisconnectClient();

            // The flag is set only after DisconnectClient returns, so if the disconnect throws, a
            // later Dispose tries it again.
            _disposed = true;
        }

    }
}
