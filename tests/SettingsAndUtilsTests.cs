/*
 * Checks that the settings store encrypts its file, round-trips its values and applies the option
 * defaults. Also checks that the date and code helpers give the strings the screens show.
 */
using System.Text;
using Telsavex.Core.Security;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Tests;

[Collection("portal")]
public class SettingsAndUtilsTests(Portal portal)
{
    [Fact]
    public void Settings_round_trip_encrypted_with_the_options_defaults()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "Key", "Settings.dat");
        // Removing the file makes the next Load fall back to the hotkey defaults from the options.
        if (File.Exists(file))
            File.Delete(file);
        SecureSettings.Initialize(Portal.Options(portal.Url));
        Assert.Equal(("사용 안함", "사용 안함"), (SecureSettings.Load().ConnectKey, SecureSettings.Load().DisconnectKey));

        SecureStorage? changed = null;
        Action<SecureStorage> handler = s => changed = s;
        SecureSettings.OnSettingsChanged += handler;
        SecureSettings.Update(s => s.RefreshToken = "refresh-token-kept-secret");
        SecureSettings.OnSettingsChanged -= handler;
        Assert.Equal("refresh-token-kept-secret", changed?.RefreshToken);
        // The token does not appear in the raw file bytes, so it is not stored as plain UTF-8.
        Assert.DoesNotContain("refresh-token", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

        // A different entropy derives a different key, so the stored token no longer loads;
        // switching back to the first entropy reads it again.
        SecureSettings.Initialize(Portal.Options(portal.Url, "another entropy"));
        Assert.Empty(SecureSettings.Load().RefreshToken);
        SecureSettings.Initialize(Portal.Options(portal.Url));
        Assert.Equal("refresh-token-kept-secret", SecureSettings.Load().RefreshToken);
        Assert.Equal("사용 안함", SecureSettings.Load().ConnectKey);
    }

    [Fact]
    public void Dates_read_as_the_screens_show_them()
    {
        // Three days, five hours and thirty minutes ahead; only the days and hours are checked,
        // since the minutes can drift while the test runs.
        var running = DateTime.Now.AddDays(3).AddHours(5).AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ss");
        var ended = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss");

        Assert.False(DateUtils.IsExpired(running));
        Assert.True(DateUtils.IsExpired(ended));
        Assert.True(DateUtils.IsExpired(null));
        Assert.StartsWith("3일 5시간", DateUtils.GetRemainTime(running));
        // A time already past shows zero rather than a negative remainder.
        Assert.Equal("0일 0시간 0분", DateUtils.GetRemainTime(ended));
        Assert.Equal("2026.11.20", DateUtils.ToFormat("2026-11-20T09:00:00", "yyyy.MM.dd"));
        Assert.Equal("-", DateUtils.ToFormat("", "yyyy-MM-dd"));
        // Content dated two days ago counts as new within a three-day window; content dated four
        // days ago does not.
        Assert.True(DateUtils.IsNewContent(DateTime.Now.AddDays(-2).ToString("s"), 3));
        Assert.False(DateUtils.IsNewContent(DateTime.Now.AddDays(-4).ToString("s"), 3));
    }

    [Fact]
    public void Codes_read_as_the_labels_the_view_models_compare()
    {
        Assert.Equal("통신사 고정 VPN", ConvertUtils.ToServiceType("Dedi"));
        Assert.Equal("통신사 유동 VPN", ConvertUtils.ToServiceType("DYNAMIC"));
        // A code with no label, and a null value, both read as "-".
        Assert.Equal("-", ConvertUtils.ToServiceType("Lease"));
        Assert.Equal("일반 결제", ConvertUtils.ToPayType("Normal"));
        Assert.Equal("정기 결제", ConvertUtils.ToPayType("Billing"));
        Assert.Equal("-", ConvertUtils.ToPayType(null));
        Assert.True(ConvertUtils.IsConnection("Y"));
        Assert.False(ConvertUtils.IsConnection("N"));
    }
}
