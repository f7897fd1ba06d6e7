namespace VeltaLio.Tools.FileManager.BearerMessages
{
    /// <summary>
    /// Values are numbered from 0 in order, so new members must go at the end or existing class IDs
    /// will shift.
    /// </summary>
    public enum FileManagerClassID : byte
    {
        NONE = 0,
        GET_SYSTEM_DRIVE,
        GET_HOME_PATH,
        LIST,
        CREATE,
        DELETE,
        RENAME,
        GET_FILE,
        PUT_FILE,
        FILE_SEGMENT,
        FILE_COPY_ABORT,
        FILE_COPY_COMMIT,
        FILE_COPY_RESUME,
        FILE_COPY_STATUS,
        COPY_LOCAL,
        AUTHENTICATION,
        DISCONNECT_REQUEST,
        FEATURE_CAPABILITY,
        AUTHENTICATION1_1,
        COMPRESSION,
        COMPRESSION_ABORT,
        COMPRESSION_POST,
        COMPRESSION_RESUME,
        LIST_EX,
        COMPRESSION_EX,

        // Names the file manager tool (010) uses for the class IDs above.
        CLSID_FileManagerGetSystemDriveService = GET_SYSTEM_DRIVE,
        CLSID_FileManagerGetHomePathService = GET_HOME_PATH,
        CLSID_FileManagerListService = LIST,
        CLSID_FileManagerCreateService = CREATE,
        CLSID_FileManagerDeleteService = DELETE,
        CLSID_FileManagerRenameService = RENAME,
        CLSID_FileManagerGetFileService = GET_FILE,
        CLSID_FileManagerPutFileService = PUT_FILE,
        CLSID_FileManagerSegmentService = FILE_SEGMENT,
        CLSID_FileManagerCopyAbortService = FILE_COPY_ABORT,
        CLSID_FileManagerCopyCommitService = FILE_COPY_COMMIT,
        CLSID_FileManagerResumeService = FILE_COPY_RESUME,
        CLSID_FileManagerCopyLocalService = COPY_LOCAL,
        CLSID_FileManagerAuthenticateService = AUTHENTICATION,
        CLSID_FileManagerDisconnectService = DISCONNECT_REQUEST,
        CLSID_FileManagerFeatureCapabilityService = FEATURE_CAPABILITY,
        CLSID_FileManagerAuthenticate1_1Service = AUTHENTICATION1_1,
        CLSID_FileManagerCompressionService = COMPRESSION,
        CLSID_FileManagerCompressionAbortService = COMPRESSION_ABORT,
        CLSID_FileManagerCompressionResumeService = COMPRESSION_RESUME,
        CLSID_FileManagerListExService = LIST_EX,
        CLSID_FileManagerCompressionExService = COMPRESSION_EX,

        // The operation a file manager transfer session belongs to: the class ID of the request
        // that started it.
        StartCopyLocal = COPY_LOCAL,
        FileGet = GET_FILE,
        FilePut = PUT_FILE,
        StartLocalCompress = COMPRESSION,
        StartLocalCompressEx = COMPRESSION_EX,
    }

    /// <summary>
    /// Names some message classes use for the class IDs above.
    /// </summary>
    public enum BearerMessageID : byte
    {
        AUTHENTICATE = FileManagerClassID.AUTHENTICATION,
        AUTHENTICATE1_1 = FileManagerClassID.AUTHENTICATION1_1,
        COMPRESSION = FileManagerClassID.COMPRESSION,
        COMPRESSIONABORT = FileManagerClassID.COMPRESSION_ABORT,
        COMPRESSIONEX = FileManagerClassID.COMPRESSION_EX,
        COMPRESSIONPOST = FileManagerClassID.COMPRESSION_POST,
        COMPRESSIONRESUME = FileManagerClassID.COMPRESSION_RESUME,
        FILECOPYLOCAL = FileManagerClassID.COPY_LOCAL,
    }

    public enum CompressionAbortStatus
    {
        None = 0,
        Success,
        Failed,
    }
        
    public enum CompressionOperationStatus
    {
        None = 0,
        InProgress,
        Complete,
        NotSupported,
        OutOfMemory,
        InSufficientStorage,
        InternalError,
        PermissionDenied,
        AlreadyExist,

        // Names the file manager tool and its helpers use for the values above. A compression
        // request that is accepted is in progress until a post reports it complete; the wire has
        // no cancelled code, so a compression that ends without its archive is an internal error.
        Success = InProgress,
        CompressDataSuccess = Complete,
        COMPRESSION_COMPLETE = Complete,
        DeviceFull = InSufficientStorage,
        AlreadyExists = AlreadyExist,
        MEMORY_EXHAUSTED = OutOfMemory,
        IO_EXCEPTION = InternalError,
        CompressDataInternalError = InternalError,
        CompressDataCancelled = InternalError,
    }

    public enum CompressionResumeStatus
    {
        None = 0,
        Success,
        Failed,
    }

    /// <summary>
    /// Status codes for file transfers. None is 0, so a default value means no status has been set.
    /// </summary>
    public enum FileOperationStatus
    {
        None = 0,
        Success,
        PermissionDenied,
        FileNotFound,
        Failed,
        OutOfMemory,
        IntegrityError,
        SegmentMissing,
        FileAlreadyExists,

        // Names the file manager tool and its helpers use for the values above. DirAvail and
        // DirQuotaExceeded are the native helper's "directory already there" and "no room" codes.
        AccessDenied = PermissionDenied,
        NotFound = FileNotFound,
        AlreadyExists = FileAlreadyExists,
        DirAvail = FileAlreadyExists,
        DeviceFull = OutOfMemory,
        DirQuotaExceeded = OutOfMemory,
        InternalError = Failed,
        GeneralError = Failed,
        IntegrityCheckFailed = IntegrityError,
    }

    /// <summary>
    /// The values match the byte stored in _File.type.
    /// </summary>
    public enum FileTypeEnum
    {
        None = 0,
        File = 1,
        Folder = 2,

        // Names the file manager tool and its helpers use for the values above.
        FILE = File,
        DIRECT = Folder,
        Directory = Folder,
        DIRECTORY = Folder,
    }
}
