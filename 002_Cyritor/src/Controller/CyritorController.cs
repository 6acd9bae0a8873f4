/*
 * Wraps IApiService with the endpoints the client's pages call: labels, issues, viewpoints,
 * document versions, uploads and file downloads. Most methods build an endpoint string and return
 * the service's task without awaiting it, so server errors reach the caller as
 * ApiRequestException. The exception is UploadDocumentAsync, which catches every failure and
 * returns a NetError code with an empty list. It also reports progress through ProgressUpdated.
 * IssueController extends this class, and SyncService creates that subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Cyritor.Events;
using Cyritor.Models;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Descriptors;
using Cyritor.Shared.DocumentVersion;
using Cyritor.Shared.Filters;
using Cyritor.Shared.Interfaces.Services;

namespace Cyritor.Controller
{
    /// <summary>
    /// Upload outcome: ApiError for an error status from the server, HttpError for a transport
    /// failure, and Other for any other exception, such as a missing file.
    /// </summary>
    public enum NetError { Ok, ApiError, HttpError, Other }

    /// <summary>
    /// The server calls of the client's pages.
    /// </summary>
    public class CyritorController
    {
        /// <summary>
        /// This public field and the ApiService property hold the same instance. Subclasses call
        /// through the field.
        /// </summary>
        public IApiService m_apiService;

        public CyritorController(IApiService apiService)
        {
            m_apiService = apiService;
        }

        public IApiService ApiService => m_apiService;

        /// <summary>
        /// Raised by UploadDocumentAsync with the steps done of the total.
        /// </summary>
        public event EventHandler<UpdateProgressEventArgs> ProgressUpdated;

        /// <summary>
        /// The enum value is inserted by name, so Floor with project "p1" gives
        /// "label?type=Floor&amp;projectId=p1". The values are not escaped.
        /// </summary>
        public Task<IReadOnlyList<LabelDto>> GetLabelDtoByProjectIdAsync(LabelType type, string projectId)
        {
            return m_apiService.GetListAsync<LabelDto>($"label?type={type}&projectId={projectId}");
        }

        public Task<T> GetDtoByEndpointAsync<T>(string endpoint) => m_apiService.GetDtoByEndpointAsync<T>(endpoint);

        public Task<TResult> PostByEndpointAsync<TResult, TBody>(string endpoint, TBody body)
        {
            return m_apiService.SendAsync<TResult>(HttpMethod.Post, endpoint, body);
        }

        /// <summary>
        /// The PATCH method is built from its name. The body is serialized the same way as for a
        /// POST.
        /// </summary>
        public Task<TResult> PatchByEndpoint<TResult, TBody>(string endpoint, TBody body)
        {
            return m_apiService.SendAsync<TResult>(new HttpMethod("PATCH"), endpoint, body);
        }

        public Task<Issue> CreateIssueAsync(Issue issue) => PostByEndpointAsync<Issue, Issue>("issue", issue);

        public Task<Viewpoint> CreateViewpointAsync(Viewpoint viewpoint, string issueId, string projectId)
        {
            return PostByEndpointAsync<Viewpoint, Viewpoint>($"issue/{issueId}/viewpoint?projectId={projectId}", viewpoint);
        }

        /// <summary>
        /// The query string is used as the endpoint itself, and the settings are posted as the JSON
        /// body.
        /// </summary>
        public Task<IReadOnlyList<DocumentVersionDto>> GetDocumentVersionDtosAsync(string query, DocumentVersionFilteringSettingsDto settings)
        {
            return PostByEndpointAsync<IReadOnlyList<DocumentVersionDto>, DocumentVersionFilteringSettingsDto>(query, settings);
        }

        public async Task<(NetError, IReadOnlyList<DocumentVersionDto>)> UploadDocumentAsync(string path, string projectId, string folderId)
        {
            try
            {
                // The first argument stays 1 in both reports, while the second goes from 0 before
                // the upload to 1 after it succeeds. A failed upload never sends the second
                // report.
                ProgressUpdated?.Invoke(this, new UpdateProgressEventArgs(1, 0));
                IReadOnlyList<DocumentVersionDto> versions;
                // Disposing the multipart content also disposes the StreamContent and the file
                // stream it holds, so the file is closed once the upload ends.
                using (var content = new MultipartFormDataContent())
                {
                    // The file goes under the form field "file" with its name and no folder. If
                    // the file is missing, File.OpenRead throws, and the catch below maps that to
                    // NetError.Other.
                    content.Add(new StreamContent(File.OpenRead(path)), "file", Path.GetFileName(path));
                    // Because of ConfigureAwait(false), the final progress report may be raised on
                    // a thread-pool thread, so UI handlers must marshal to the dispatcher.
                    versions = await m_apiService.SendAsync<IReadOnlyList<DocumentVersionDto>>(HttpMethod.Post, $"document?projectId={projectId}&folderId={folderId}", content).ConfigureAwait(false);
                }
                ProgressUpdated?.Invoke(this, new UpdateProgressEventArgs(1, 1));
                return (NetError.Ok, versions);
            }
            catch (Exception ex)
            {
                Log.Error($"uploading {path} failed", ex);
                // An ApiRequestException is checked first, because only the server's error status
                // produces one. A failed connection gives HttpRequestException.
                var error = ex is ApiRequestException ? NetError.ApiError : ex is HttpRequestException ? NetError.HttpError : NetError.Other;
                // A failure returns an empty list rather than null, so callers can check the error
                // and still loop over the result.
                return (error, new List<DocumentVersionDto>());
            }
        }

        /// <summary>
        /// Downloads the file at fileUrl into a temp file and returns its path.
        /// </summary>
        public async Task<string> GetModelPathAsync(string fileId, string fileUrl)
        {
            // The temp file is named by fileId alone. Fetching the same id again overwrites the
            // earlier download, because DownloadFileAsync uses File.Create.
            var path = Path.Combine(Path.GetTempPath(), fileId);
            await m_apiService.DownloadFileAsync(fileUrl, path).ConfigureAwait(false);
            return path;
        }
    }
}
