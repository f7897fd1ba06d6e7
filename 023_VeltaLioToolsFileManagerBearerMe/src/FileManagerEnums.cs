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
        AlreadyExist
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
        FileAlreadyExists
    }

    /// <summary>
    /// The values match the byte stored in _File.type.
    /// </summary>
    public enum FileTypeEnum
    {
        None = 0,
        File = 1,
        Folder = 2,
    }
}
