/*
 * Defines the asynchronous Google Drive client contract and the delegate types around it. Each
 * operation returns a task of ClientResult or ClientResult<T>, which callers check through
 * Success, Value and ErrorMessage, as the upload provider does before using a folder or file id.
 * Logging is exposed as two settable callback properties, with matching delegate types declared
 * here.
 */
using Google.Apis.Drive.v3.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Google.Drive.Library
{
    public delegate void DriveClientLogger(LogLevel log_level, string message, params object[] args);
    public delegate void DriveClientExceptionLogger(LogLevel log_level, System.Exception ex, bool log_inner_exceptions = false);
    /// <summary>
    /// Parameterless factories for a pending ClientResult, so an operation can be passed around and
    /// started later by invoking it.
    /// </summary>
    public delegate Task<ClientResult> ParamsAction();
    public delegate Task<ClientResult<T>> ParamsAction<T>();

    public interface IDriveClient
    {
        DriveClientLogger LoggerCallback { get; set; }
        DriveClientExceptionLogger ExceptionLoggerCallback { get; set; }
        bool IsConnected { get; }
        void LogMessage(LogLevel log_level, string message);
        void LogException(LogLevel log_level, System.Exception ex, bool log_inner_exceptions = false);
        Task<ClientResult> ConnectAsync();
        Task<ClientResult<File>> GetFileAsync(string file_id);
        Task<ClientResult<IList<File>>> GetFilesAsync();
        /// <summary>
        /// Parent folder parameters default to Constants.DEFAULT_ID, the same value Fields.Load
        /// uses when the Folder field is empty.
        /// </summary>
        Task<ClientResult<IList<File>>> SearchAsync(string search_term, string parent_folder_id = Constants.DEFAULT_ID);
        Task<ClientResult<IList<File>>> SearchFoldersAsync(string search_term, string parent_folder_id = Constants.DEFAULT_ID);
        Task<ClientResult<IList<File>>> SearchDocumentsAsync(string search_term, string parent_folder_id = Constants.DEFAULT_ID);
        /// <summary>
        /// The upload provider calls this with the chosen folder id and filters the returned
        /// children by mime type and name itself.
        /// </summary>
        Task<ClientResult<IList<File>>> GetFolderChildrenAsync(string folder_id = Constants.DEFAULT_ID);
        Task<ClientResult<File>> UploadFileAsync(string file_path, string upload_folder_id);
        /// <summary>
        /// The overload that takes metadata; the upload provider passes a File carrying only Name
        /// and Properties.
        /// </summary>
        Task<ClientResult<File>> UploadFileAsync(string file_path, File file, string upload_folder_id);
        Task<ClientResult<File>> CreateFolderAsync(string name, string parent_folder_id);
        Task<ClientResult<File>> RenameObjectAsync(string new_name, string object_id);
        Task<ClientResult<bool>> DirectoryExistsAsync(string directory_id);
        Task<ClientResult<bool>> DirectoryExistsAsync(File folder);
        Task<ClientResult<string>> DownloadFileAsync(string file_id, string output_directory, bool delete_server_file);
        Task<ClientResult<IList<string>>> DownloadFilesAsync(string folder_id, string download_matching_wildcards, string delete_matching_wildcards, string output_directory, bool delete_server_file, int file_count_limit);
        Task<ClientResult> DeleteObjectAsync(string file_id);
    }
}
