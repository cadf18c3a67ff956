using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using File = Google.Apis.Drive.v3.Data.File;

namespace PriraTor.Connectors.Google.Drive.Library
{
    /// <summary>
    /// IDriveClient on Google.Apis.Drive.v3's DriveService, signed in with a service account key. An
    /// empty service url means Google's own service; a null folder id means the root.
    /// </summary>
    public class DriveClient : IDriveClient
    {
        private const string FILE_FIELDS = "id, name, mimeType, parents, owners, properties";

        private readonly string _keyFile;
        private readonly string _serviceUrl;
        private DriveService _service;

        public DriveClient(string key_file, string service_url)
        {
            _keyFile = key_file;
            _serviceUrl = service_url;
        }

        public DriveClientLogger LoggerCallback { get; set; }
        public DriveClientExceptionLogger ExceptionLoggerCallback { get; set; }
        public bool IsConnected => _service != null;

        public static bool IsDirectory(File file)
        {
            return file.MimeType == Constants.FOLDER_MIMETYPE;
        }

        public void LogMessage(LogLevel log_level, string message)
        {
            LoggerCallback?.Invoke(log_level, message);
        }

        public void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false)
        {
            ExceptionLoggerCallback?.Invoke(log_level, ex, log_inner_exceptions);
        }

        /// <summary>
        /// Signs in and reads the root folder, so that a bad key file or service fails here.
        /// </summary>
        public async Task<ClientResult> ConnectAsync()
        {
            return await ExecuteAsync(async () =>
            {
                var service = new DriveService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = GoogleCredential.FromFile(_keyFile).CreateScoped(DriveService.Scope.Drive),
                    BaseUri = string.IsNullOrEmpty(_serviceUrl) ? null : _serviceUrl.TrimEnd('/') + "/drive/v3/"
                });
                await service.Files.Get(Constants.DEFAULT_ID).ExecuteAsync().ConfigureAwait(false);
                _service = service;
                LogMessage(LogLevel.Debug, "Connected to Google Drive");
                return ClientResult<bool>.Ok(true);
            }).ConfigureAwait(false);
        }

        public Task<ClientResult<File>> GetFileAsync(string file_id)
        {
            return ExecuteAsync(async () => ClientResult<File>.Ok(await GetAsync(file_id).ConfigureAwait(false)));
        }

        public Task<ClientResult<IList<File>>> GetFilesAsync()
        {
            return ListAsync("trashed = false");
        }

        public Task<ClientResult<IList<File>>> SearchAsync(string search_term, string parent_folder_id = Constants.DEFAULT_ID)
        {
            return ListAsync(InFolder(parent_folder_id) + $" and name contains '{Escape(search_term)}'");
        }

        public Task<ClientResult<IList<File>>> SearchFoldersAsync(string search_term, string parent_folder_id = Constants.DEFAULT_ID)
        {
            return ListAsync(InFolder(parent_folder_id) + $" and mimeType = '{Constants.FOLDER_MIMETYPE}' and name contains '{Escape(search_term)}'");
        }

        public Task<ClientResult<IList<File>>> SearchDocumentsAsync(string search_term, string parent_folder_id = Constants.DEFAULT_ID)
        {
            return ListAsync(InFolder(parent_folder_id) + $" and mimeType != '{Constants.FOLDER_MIMETYPE}' and name contains '{Escape(search_term)}'");
        }

        public Task<ClientResult<IList<File>>> GetFolderChildrenAsync(string folder_id = Constants.DEFAULT_ID)
        {
            return ListAsync(InFolder(folder_id));
        }

        public Task<ClientResult<File>> UploadFileAsync(string file_path, string upload_folder_id)
        {
            return UploadFileAsync(file_path, new File(), upload_folder_id);
        }

        /// <summary>
        /// Uploads under the file's name, else the path's, with the file's properties.
        /// </summary>
        public Task<ClientResult<File>> UploadFileAsync(string file_path, File file, string upload_folder_id)
        {
            return ExecuteAsync(async () =>
            {
                file.Name = file.Name ?? Path.GetFileName(file_path);
                file.Parents = new List<string> {upload_folder_id ?? Constants.DEFAULT_ID};
                var contentType = MimeUtil.GetMimeTypeFromExtension(Path.GetExtension(file_path));

                using (var stream = System.IO.File.OpenRead(file_path))
                {
                    var request = _service.Files.Create(file, stream,
                        string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType);
                    request.Fields = FILE_FIELDS;
                    var progress = await request.UploadAsync().ConfigureAwait(false);
                    if (progress.Exception != null)
                        throw progress.Exception;

                    LogMessage(LogLevel.Debug, $"Uploaded {file_path} as {request.ResponseBody.Id}");
                    return ClientResult<File>.Ok(request.ResponseBody);
                }
            });
        }

        public Task<ClientResult<File>> CreateFolderAsync(string name, string parent_folder_id)
        {
            var folder = new File
            {
                Name = name,
                MimeType = Constants.FOLDER_MIMETYPE,
                Parents = new List<string> {parent_folder_id ?? Constants.DEFAULT_ID}
            };
            return ExecuteAsync(async () =>
            {
                var request = _service.Files.Create(folder);
                request.Fields = FILE_FIELDS;
                return ClientResult<File>.Ok(await request.ExecuteAsync().ConfigureAwait(false));
            });
        }

        public Task<ClientResult<File>> RenameObjectAsync(string new_name, string object_id)
        {
            return ExecuteAsync(async () =>
            {
                var request = _service.Files.Update(new File {Name = new_name}, object_id);
                request.Fields = FILE_FIELDS;
                return ClientResult<File>.Ok(await request.ExecuteAsync().ConfigureAwait(false));
            });
        }

        /// <summary>
        /// False when there is no such item or it is not a folder.
        /// </summary>
        public Task<ClientResult<bool>> DirectoryExistsAsync(string directory_id)
        {
            return ExecuteAsync(async () =>
            {
                try
                {
                    return ClientResult<bool>.Ok(IsDirectory(await GetAsync(directory_id).ConfigureAwait(false)));
                }
                catch (global::Google.GoogleApiException ex) when (ex.HttpStatusCode == HttpStatusCode.NotFound)
                {
                    return ClientResult<bool>.Ok(false);
                }
            });
        }

        public Task<ClientResult<bool>> DirectoryExistsAsync(File folder)
        {
            return DirectoryExistsAsync(folder.Id);
        }

        /// <summary>
        /// Downloads the file into the directory under its own name and gives the path written.
        /// </summary>
        public Task<ClientResult<string>> DownloadFileAsync(string file_id, string output_directory, bool delete_server_file)
        {
            return ExecuteAsync(async () => ClientResult<string>.Ok(
                await DownloadAsync(await GetAsync(file_id).ConfigureAwait(false), output_directory, delete_server_file)
                    .ConfigureAwait(false)));
        }

        /// <summary>
        /// Downloads the folder's files that match the download wildcards, at most file_count_limit of
        /// them (0: no limit), and deletes those that match the delete wildcards; gives the paths written.
        /// </summary>
        public Task<ClientResult<IList<string>>> DownloadFilesAsync(string folder_id, string download_matching_wildcards,
            string delete_matching_wildcards, string output_directory, bool delete_server_file, int file_count_limit)
        {
            return ExecuteAsync<IList<string>>(async () =>
            {
                var paths = new List<string>();
                var children = await GetFolderChildrenAsync(folder_id).ConfigureAwait(false);
                if (!children.Success)
                    return ClientResult<IList<string>>.Fail(children.ErrorMessage);

                foreach (var file in children.Value.Where(x => !IsDirectory(x)))
                {
                    var download = Matches(download_matching_wildcards, file.Name) &&
                        (file_count_limit <= 0 || paths.Count < file_count_limit);
                    if (download)
                    {
                        paths.Add(await DownloadAsync(file, output_directory, delete_server_file).ConfigureAwait(false));
                    }

                    // A file that the download already removed is not deleted twice.
                    if (!(download && delete_server_file) && Matches(delete_matching_wildcards, file.Name))
                        await _service.Files.Delete(file.Id).ExecuteAsync().ConfigureAwait(false);
                }

                return ClientResult<IList<string>>.Ok(paths);
            });
        }

        public async Task<ClientResult> DeleteObjectAsync(string file_id)
        {
            return await ExecuteAsync(async () =>
            {
                await _service.Files.Delete(file_id).ExecuteAsync().ConfigureAwait(false);
                return ClientResult<bool>.Ok(true);
            }).ConfigureAwait(false);
        }

        #region Private

        /// <summary>
        /// Writes the listed file into the directory under its own name and gives the path written.
        /// </summary>
        private async Task<string> DownloadAsync(File file, string output_directory, bool delete_server_file)
        {
            var path = Path.Combine(output_directory, file.Name);

            using (var stream = System.IO.File.Create(path))
            {
                var progress = await _service.Files.Get(file.Id).DownloadAsync(stream).ConfigureAwait(false);
                if (progress.Exception != null)
                    throw progress.Exception;
            }

            LogMessage(LogLevel.Debug, $"Downloaded {file.Id} to {path}");
            if (delete_server_file)
                await _service.Files.Delete(file.Id).ExecuteAsync().ConfigureAwait(false);

            return path;
        }

        private Task<File> GetAsync(string file_id)
        {
            var request = _service.Files.Get(file_id ?? Constants.DEFAULT_ID);
            request.Fields = FILE_FIELDS;
            return request.ExecuteAsync();
        }

        /// <summary>
        /// Lists every page of the files that the query finds.
        /// </summary>
        private Task<ClientResult<IList<File>>> ListAsync(string query)
        {
            return ExecuteAsync<IList<File>>(async () =>
            {
                var files = new List<File>();
                string pageToken = null;
                do
                {
                    var request = _service.Files.List();
                    request.Q = query;
                    request.Fields = $"nextPageToken, files({FILE_FIELDS})";
                    request.PageToken = pageToken;

                    var page = await request.ExecuteAsync().ConfigureAwait(false);
                    files.AddRange(page.Files);
                    pageToken = page.NextPageToken;
                } while (pageToken != null);

                return ClientResult<IList<File>>.Ok(files);
            });
        }

        /// <summary>
        /// Runs the call, and turns what it throws into a failed result after logging it.
        /// </summary>
        private async Task<ClientResult<T>> ExecuteAsync<T>(ParamsAction<T> action)
        {
            try
            {
                return await action().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogException(LogLevel.Error, ex);
                return ClientResult<T>.Fail(ex.Message);
            }
        }

        private static string InFolder(string folder_id)
        {
            return $"'{Escape(folder_id ?? Constants.DEFAULT_ID)}' in parents and trashed = false";
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Matches the name, without case, against '|'-separated wildcards ('*' and '?'); no wildcard
        /// matches no name.
        /// </summary>
        private static bool Matches(string wildcards, string name)
        {
            return (wildcards ?? "").Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries)
                .Any(wildcard => Regex.IsMatch(name,
                    "^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                    RegexOptions.IgnoreCase));
        }

        #endregion
    }
}
