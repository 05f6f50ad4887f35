using System.Net.Http;
using System.Threading.Tasks;
using Telsavex.Core.API.ApiModels;

namespace Telsavex.Core.API
{
    public class AuthClient : ApiClient
    {
        /// <summary>Null when the API refuses the ID and password.</summary>
        public Task<ObjectResponse<SignInResult>?> SignIn(string userId, string password) =>
            Send<ObjectResponse<SignInResult>>(HttpMethod.Post, "api/auth/sign-in", new { userId, password });
    }
}
