using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using PortalApi;
using Telsavex.Core.API;
using Telsavex.Core.Security;
using Telsavex.Core.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telsavex.Core.Tests;

/// <summary>
/// The portal API stand-in on 127.0.0.1, the core's settings pointed at it as App.OnStartup
/// points them, and the dialer stand-ins of stubs/vpn first on PATH.
/// </summary>
public sealed class Portal : IAsyncLifetime
{
    private WebApplication? _app;

    public string Url { get; private set; } = string.Empty;

    /// <summary>
    /// Tests pass a different entropy to get a different encryption key for the same settings file.
    /// </summary>
    public static SecureOptions Options(string url, string entropy = "test entropy") => new()
    {
        BrandName = "BrareMex",
        AdmURL = url,
        Entropy = System.Text.Encoding.UTF8.GetBytes(entropy),
        Scope = DataProtectionScope.CurrentUser,
        DefaultConnectSelected = "사용 안함",
        DefaultDisConnectSelected = "사용 안함",
        AppVersion = "1.0.0.0"
    };

    public async Task InitializeAsync()
    {
        // Port 0 lets the system choose the port, and Urls gives the bound address once StartAsync
        // has run.
        _app = PortalServer.Create(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        Url = _app.Urls.First();

        var root = AppContext.BaseDirectory;
        // Climbs from the build output to the folder that holds the solution file.
        while (!File.Exists(Path.Combine(root, "BrareMex.sln")))
            root = Path.GetDirectoryName(root)!;
        Environment.SetEnvironmentVariable("PATH",
            Path.Combine(root, "stubs", "vpn") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        SecureSettings.Initialize(Options(Url));
        VpnConnection.Initialize("BrareMexTest");
    }

    /// <summary>Signs in and keeps the tokens, as the login screen does.</summary>
    public static async Task SignIn(string userId, string password)
    {
        // Throws a null reference when the sign-in is refused; only the access token and the
        // member type are kept.
        var result = (await new AuthClient().SignIn(userId, password))!.Data!;
        SecureSettings.Update(s =>
        {
            s.AccessToken = result.AccessToken;
            s.MemberType = result.MemberType;
        });
    }

    public Task DisposeAsync() => _app!.StopAsync();
}

[CollectionDefinition("portal")]
public class PortalCollection : ICollectionFixture<Portal>
{
}
