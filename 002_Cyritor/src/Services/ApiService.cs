/*
 * Sends every request through one HttpClient whose base address is the API URL. The login token is
 * carried as a default Bearer header. Request bodies are serialized with camelCase JSON, except
 * HttpContent, which is passed through unchanged. Every response goes through CheckAsync, which
 * throws ApiRequestException on a non-success status; ReadAsync then deserializes the body to T.
 * Downloads use the same check before the target file is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyritor.Shared;
using Cyritor.Shared.Classes;
using Cyritor.Shared.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyritor.Services
{
    /// <summary>
    /// Calls the server's API with JSON; an error answer raises ApiRequestException.
    /// </summary>
    public class ApiService : IApiService
    {
        /// <summary>
        /// A single static settings instance gives camelCase names both when serializing bodies and
        /// when reading answers.
        /// </summary>
        private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        /// <summary>
        /// One client serves all calls, so the Authorization header set by Token applies to every
        /// later request, including downloads.
        /// </summary>
        private readonly HttpClient m_client;
        private string m_token;

        public ApiService(string apiUrl)
        {
            m_client = new HttpClient { BaseAddress = new Uri(apiUrl) };
        }

        /// <summary>
        /// Bearer token from the login, sent with every call.
        /// </summary>
        public string Token
        {
            get => m_token;
            set
            {
                m_token = value;
                // Setting Token to null removes the header, so later calls go out without
                // authorization.
                m_client.DefaultRequestHeaders.Authorization = value == null ? null : new AuthenticationHeaderValue("Bearer", value);
            }
        }

        /// <summary>
        /// Same as GetListAsync, kept under this name.
        /// </summary>
        public Task<IReadOnlyList<T>> GetDataByEndpointAsync<T>(string endpoint) => GetListAsync<T>(endpoint);

        public Task<IReadOnlyList<T>> GetListAsync<T>(string endpoint) => GetDtoByEndpointAsync<IReadOnlyList<T>>(endpoint);

        public Task<T> GetDtoByEndpointAsync<T>(string endpoint, CancellationToken cancellationToken = default)
        {
            // The GET starts at once, and ReadAsync awaits it, checks the status and parses the
            // body.
            return ReadAsync<T>(m_client.GetAsync(endpoint, cancellationToken));
        }

        public Task<T> SendAsync<T>(HttpMethod method, string endpoint, object body)
        {
            // HttpContent such as a multipart upload is sent as it is. Any other non-null body
            // becomes UTF-8 JSON. A null body sends a request with no content.
            var content = body as HttpContent;
            if (content == null && body != null)
            {
                content = new StringContent(JsonConvert.SerializeObject(body, s_jsonSettings), Encoding.UTF8, "application/json");
            }
            return ReadAsync<T>(m_client.SendAsync(new HttpRequestMessage(method, endpoint) { Content = content }));
        }

        public async Task DownloadFileAsync(string url, string path)
        {
            // The status is checked before File.Create runs, so an error answer throws without
            // creating or truncating the target file. An absolute url bypasses the base address.
            using (var response = await CheckAsync(m_client.GetAsync(url)).ConfigureAwait(false))
            using (var file = File.Create(path))
            {
                await response.Content.CopyToAsync(file).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A POST without a body. The answer is parsed as object and discarded.
        /// </summary>
        public Task LoginProjectAsync(string projectId) => SendAsync<object>(HttpMethod.Post, $"project/{projectId}/login", null);

        /// <summary>
        /// Every failure is logged and swallowed, so this call never throws.
        /// </summary>
        public async Task TryLogoutProjectAsync()
        {
            try
            {
                await SendAsync<object>(HttpMethod.Post, "project/logout", null).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("project logout failed", ex);
            }
        }

        public Task<CollaboratorDto> GetCurrentCollaboratorAsync() => GetDtoByEndpointAsync<CollaboratorDto>("collaborator/current");

        private static async Task<T> ReadAsync<T>(Task<HttpResponseMessage> request)
        {
            using (var response = await CheckAsync(request).ConfigureAwait(false))
            {
                // The whole body is read as a string and deserialized with the same camelCase
                // settings used for sending.
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), s_jsonSettings);
            }
        }

        private static async Task<HttpResponseMessage> CheckAsync(Task<HttpResponseMessage> request)
        {
            var response = await request.ConfigureAwait(false);
            // Any status outside 200–299 throws with the status code and a message such as "<uri>:
            // 404 Not Found".
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiRequestException(response.StatusCode, $"{response.RequestMessage.RequestUri}: {(int)response.StatusCode} {response.ReasonPhrase}");
            }
            return response;
        }
    }
}
