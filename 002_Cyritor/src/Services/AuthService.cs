/*
 * Logs the user in and out through the shared ApiService, so the token it stores is sent with
 * every later call on that service.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Cyritor.Shared.Interfaces.Services;
using Newtonsoft.Json.Linq;

namespace Cyritor.Services
{
    /// <summary>
    /// Signs the user in and out; the token is kept in the API service.
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly ApiService m_apiService;

        public AuthService(ApiService apiService)
        {
            m_apiService = apiService;
        }

        public async Task LoginAsync(string username, string password)
        {
            // The credentials go as a JSON object with username and password fields. The token is
            // read from the "token" field of the answer.
            var answer = await m_apiService.SendAsync<JObject>(HttpMethod.Post, "auth/login", new { username, password });
            // If the answer has no "token", the cast gives null, which leaves the client without
            // an Authorization header.
            m_apiService.Token = (string)answer["token"];
        }

        public async Task LogoutAsync()
        {
            // If the logout call throws, the next line is skipped and the token stays set.
            await m_apiService.SendAsync<object>(HttpMethod.Post, "auth/logout", null);
            m_apiService.Token = null;
        }
    }
}
