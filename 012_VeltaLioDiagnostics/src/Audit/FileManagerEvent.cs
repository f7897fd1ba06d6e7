namespace VeltaLio.Diagnostics.Audit;

/// <summary>
/// File Manager Platform event
/// </summary>
[Title("FileManager")]
public enum FileManagerEvent
{
    /// <summary>
    /// File copy process begin event
    /// </summary>
    FileCopyBegin,
    /// <summary>
    /// File copy process end event
    /// </summary>
    FileCopyEnd,
    /// <summary>
    /// File deletion process begin event
    /// </summary>
    FileDeleteBegin,
    /// <summary>
    /// File deletion process end event
    /// </summary>
    FileDeleteEnd,
    /// <summary>
    /// File rename process begin event
    /// </summary>
    FileRenameBegin,
    /// <summary>
    /// File rename process end event
    /// </summary>
    FileRenameEnd,
    /// <summary>
    /// File creation process begin event
    /// </summary>
    FileCreateBegin,
    /// <summary>
    /// File creation process end event
    /// </summary>
    FileCreateEnd,
    /// <summary>
    /// File download process begin event
    /// </summary>
    FileDownloadBegin,
    /// <summary>
    /// File download process end event
    /// </summary>
    FileDownloadEnd,
    /// <summary>
    /// File upload process begin event
    /// </summary>
    FileUploadBegin,
    /// <summary>
    /// File upload process end event
    /// </summary>
    FileUploadEnd,
    
    /// <summary>
    /// Folder copy process begin event
    /// </summary>
    FolderCopyBegin,
    /// <summary>
    /// Folder copy process end event
    /// </summary>
    FolderCopyEnd,
    /// <summary>
    /// Folder deletion process begin event
    /// </summary>
    FolderDeleteBegin,
    /// <summary>
    /// Folder deletion process end event
    /// </summary>
    FolderDeleteEnd,
    /// <summary>
    /// Folder rename process begin event
    /// </summary>
    FolderRenameBegin,
    /// <summary>
    /// Folder rename process end event
    /// </summary>
    FolderRenameEnd,
    /// <summary>
    /// Folder creation process begin event
    /// </summary>
    FolderCreateBegin,
    /// <summary>
    /// Folder creation process end event
    /// </summary>
    FolderCreateEnd,
    /// <summary>
    /// Folder download process begin event
    /// </summary>
    FolderDownloadBegin,
    /// <summary>
    /// Folder download process end event
    /// </summary>
    FolderDownloadEnd,
    /// <summary>
    /// Folder upload process begin event
    /// </summary>
    FolderUploadBegin,
    /// <summary>
    /// Folder upload process end event
    /// </summary>
    FolderUploadEnd,
    /// <summary>
    /// These three have no Begin/End pair, unlike the members above, so each stands for a single
    /// event rather than the start or finish of an operation.
    /// </summary>
    FolderNavigation,
    FileCompression,
    FolderCompression,
    // Events the file manager tool logs.
    ListFile,
    CopyFile,
    CopyFileFail,
    CopyToLocation,
    FilesCopyStart,
    CreateFile,
    CreateFileFail,
    CreateFolder,
    CreateFolderFail,
    DeleteFile,
    DeleteFileFail,
    DeleteFolder,
    DeleteFolderFail,
    RenameFile,
    RenameFileFail,
    RenameFolder,
    RenameFolderFail,
    DownloadFile,
    DownloadFileFail,
    FileDownloadError,
    UploadFile,
    UploadFileFail,
    FileUploadSuccess,
    GetFileCommand,
    PutFileCommand,
    FileCompress,
    FolderCompress,
    Session
}
