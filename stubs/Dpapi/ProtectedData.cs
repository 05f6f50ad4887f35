// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), which exists only on
// Windows: the net10.0 build of the core encrypts its settings through this. It is a real,
// reversible AES encryption whose key comes from the entropy and from the machine (and, for
// CurrentUser, the user), so nothing readable reaches the disk; it is not Windows' own key store.
using System.Text;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine
    }

    public static class ProtectedData
    {
        public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            using var aes = Create(optionalEntropy, scope);
            var iv = RandomNumberGenerator.GetBytes(16);
            return [.. iv, .. aes.EncryptCbc(userData, iv)];
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            using var aes = Create(optionalEntropy, scope);
            return aes.DecryptCbc(encryptedData.AsSpan(16), encryptedData.AsSpan(0, 16));
        }

        private static Aes Create(byte[]? entropy, DataProtectionScope scope)
        {
            var owner = scope == DataProtectionScope.CurrentUser
                ? Environment.MachineName + "\\" + Environment.UserName
                : Environment.MachineName;
            var aes = Aes.Create();
            aes.Key = SHA256.HashData([.. Encoding.UTF8.GetBytes(owner), .. entropy ?? []]);
            return aes;
        }
    }
}
