/*
 * One cached SecureStorage is shared per process. It is read from disk on the first Load and
 * rewritten whole on each Update, and every access goes through one lock. Initialize should run
 * before the first Load, because Read uses the options' entropy, scope and defaults. Initialize
 * also drops the cache, so the next Load reads again with the new options.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Security
{
    /// <summary>
    /// The user's settings, kept encrypted with DPAPI (the options' Entropy and Scope) in
    /// Key/Settings.dat in the program's folder.
    /// </summary>
    public static class SecureSettings
    {
        private static readonly object Sync = new();
        private static SecureStorage? _current;

        public static SecureOptions Options { get; private set; } = new();

        public static event Action<SecureStorage>? OnSettingsChanged;

        private static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Key", "Settings.dat");

        public static void Initialize(SecureOptions options)
        {
            lock (Sync)
            {
                Options = options;
                _current = null;
            }
        }

        public static SecureStorage Load()
        {
            // Every caller gets the same instance, so edits made outside Update are visible to all
            // but are not saved.
            lock (Sync)
                return _current ??= Read();
        }

        public static void Update(Action<SecureStorage> change)
        {
            SecureStorage storage;
            lock (Sync)
            {
                // Calling Load here is allowed because C# locks are reentrant on the same thread.
                storage = Load();
                change(storage);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.WriteAllBytes(FilePath, ProtectedData.Protect(
                    JsonSerializer.SerializeToUtf8Bytes(storage), Options.Entropy, Options.Scope));
            }
            // Raised outside the lock with the cached instance itself, so a handler may call Load
            // or Update.
            OnSettingsChanged?.Invoke(storage);
        }

        private static SecureStorage Read()
        {
            try
            {
                if (File.Exists(FilePath))
                    return JsonSerializer.Deserialize<SecureStorage>(
                        ProtectedData.Unprotect(File.ReadAllBytes(FilePath), Options.Entropy, Options.Scope))!;
            }
            catch (Exception ex)
            {
                // Wrong entropy or scope, or a damaged file, ends here; the next Update overwrites
                // the file.
                LogManager.Instance.Log($"Settings unreadable, defaults used: {ex.Message}");
            }
            // A missing file reaches these defaults without a log line.
            return new SecureStorage
            {
                ConnectKey = Options.DefaultConnectSelected,
                DisconnectKey = Options.DefaultDisConnectSelected
            };
        }
    }
}
