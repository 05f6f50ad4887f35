/*
 * Holds the user's saved state as stored in Settings.dat: the connect and disconnect keys, the
 * tokens, and the sign-in choices. ApiClient sends AccessToken as a bearer token only when it is
 * not empty.
 */
namespace Telsavex.Core.Security
{
    public class SecureStorage
    {
        public string ConnectKey { get; set; } = string.Empty;
        public string DisconnectKey { get; set; } = string.Empty;
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public bool IsAutoLogin { get; set; }
        public string AutoLoginId { get; set; } = string.Empty;
        public string UserId { get; set; } = string.Empty;
        public bool IsRememberId { get; set; }
        public string MemberType { get; set; } = string.Empty;
    }
}
