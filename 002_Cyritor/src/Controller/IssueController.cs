/*
 * Adds the issue-page calls to CyritorController, using the same API service: listing issues from
 * a given endpoint, replacing an issue and listing collaborators.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Cyritor.Models;
using Cyritor.Shared;
using Cyritor.Shared.Interfaces.Services;

namespace Cyritor.Controller
{
    /// <summary>
    /// The server calls of the issue pages.
    /// </summary>
    public class IssueController : CyritorController
    {
        public IssueController(IApiService apiService) : base(apiService)
        {
        }

        /// <summary>
        /// The endpoint is passed through unchanged, so the caller builds any query string.
        /// </summary>
        public Task<IReadOnlyList<Issue>> GetIssuesAsync(string endpoint) => m_apiService.GetListAsync<Issue>(endpoint);

        /// <summary>
        /// Sends the whole issue as a PUT to "issue". The answer is parsed as an Issue, but the
        /// result is not exposed through the returned Task.
        /// </summary>
        public Task UpdateIssueAsync(Issue issue) => m_apiService.SendAsync<Issue>(HttpMethod.Put, "issue", issue);

        public Task<IReadOnlyList<CollaboratorDto>> GetCollaboratorsAsync() => m_apiService.GetListAsync<CollaboratorDto>("collaborator");
    }
}
