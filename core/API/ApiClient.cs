using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Telsavex.Core.Security;

namespace Telsavex.Core.API
{
    /// <summary>
    /// Calls the portal's web API at SecureOptions.AdmURL with the stored access token. A request
    /// the API refuses (4xx) answers null; an unreachable or failing API throws
    /// HttpRequestException.
    /// </summary>
    public class ApiClient
    {
        private static readonly HttpClient Http = new();
        private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        internal async Task<T?> Send<T>(HttpMethod method, string path, object? body = null)
        {
            using var request = new HttpRequestMessage(method, SecureSettings.Options.AdmURL.TrimEnd('/') + "/" + path);
            var token = SecureSettings.Load().AccessToken;
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = JsonContent.Create(body, options: Json);

            using var response = await Http.SendAsync(request);
            if ((int)response.StatusCode is >= 400 and < 500)
                return default;
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(Json);
        }
    }
}
