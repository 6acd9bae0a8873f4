using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyritor.Shared.Interfaces.Services
{
    /// <summary>
    /// Calls the server's API; endpoints are relative to the API address.
    /// </summary>
    public interface IApiService
    {
        Task<IReadOnlyList<T>> GetDataByEndpointAsync<T>(string endpoint);
        Task<T> GetDtoByEndpointAsync<T>(string endpoint, CancellationToken cancellationToken = default);
        Task<IReadOnlyList<T>> GetListAsync<T>(string endpoint);
        Task LoginProjectAsync(string projectId);
        Task TryLogoutProjectAsync();
        Task<CollaboratorDto> GetCurrentCollaboratorAsync();
        // body goes as JSON, or as it is when it is HttpContent
        Task<T> SendAsync<T>(HttpMethod method, string endpoint, object body);
        Task DownloadFileAsync(string url, string path);
    }

    public interface IAuthService
    {
        Task LoginAsync(string username, string password);
        Task LogoutAsync();
    }
}
