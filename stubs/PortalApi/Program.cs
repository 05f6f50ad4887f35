// Stand-in for the portal's web API, which cannot be had here; not the real service. It does the
// real work on data.json beside it: sign-in checks the password and issues a token, and every
// other call but the app version refuses a missing or unknown token (401). Services are the
// signed-in user's, paged and filtered by keyword; notices are paged; a service's access info
// gives the dialers what they need; the latest version is kept for each app type.
// Run: dotnet run --project stubs/PortalApi -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Text.Json;

namespace PortalApi;

public static class PortalServer
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var data = JsonSerializer.Deserialize<PortalData>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web)!;
        var tokens = new ConcurrentDictionary<string, User>();

        User? Caller(HttpRequest request) =>
            request.Headers.Authorization.ToString() is var auth && auth.StartsWith("Bearer ")
                && tokens.TryGetValue(auth[7..], out var user) ? user : null;

        // A "main" member sees all of its services; any other member only the one its id names.
        IEnumerable<ServiceRow> Visible(User user) =>
            data.Services.Where(s => user.MemberType == "main" ? s.Owner == user.UserId : s.SubId == user.UserId);

        app.MapPost("/api/auth/sign-in", (SignIn body) =>
        {
            var user = data.Users.FirstOrDefault(u => u.UserId == body.UserId && u.Password == body.Password);
            if (user == null)
                return Results.Unauthorized();
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return Results.Ok(new { data = new { accessToken = token, refreshToken = Guid.NewGuid().ToString("N"), user.MemberType } });
        });

        app.MapGet("/api/services", (HttpRequest request, int page, int size, string? keyword) =>
            Caller(request) is not { } user ? Results.Unauthorized()
            : Page(Visible(user)
                .Where(s => string.IsNullOrEmpty(keyword) || s.SubId.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                .Select(s => s.Public()), page, size));

        app.MapGet("/api/services/{subId}", (HttpRequest request, string subId) =>
            Caller(request) is not { } user ? Results.Unauthorized()
            : Visible(user).FirstOrDefault(s => s.SubId == subId) is { } service ? Results.Ok(new { data = service.Public() })
            : Results.NotFound());

        // An ended service gives no access.
        app.MapGet("/api/services/{subId}/access", (HttpRequest request, string subId) =>
            Caller(request) is not { } user ? Results.Unauthorized()
            : Visible(user).FirstOrDefault(s => s.SubId == subId && s.ServiceEndedYn == "N") is { } service
                ? Results.Ok(new { data = service.Access })
            : Results.NotFound());

        app.MapGet("/api/notices", (HttpRequest request, int page, int size) =>
            Caller(request) == null ? Results.Unauthorized()
            : Page(data.Notices.OrderByDescending(n => n.No).Select(n => new { n.No, n.Title, n.RegDate }), page, size));

        // The detail carries no number.
        app.MapGet("/api/notices/{no:int}", (HttpRequest request, int no) =>
            Caller(request) == null ? Results.Unauthorized()
            : data.Notices.FirstOrDefault(n => n.No == no) is { } notice
                ? Results.Ok(new { data = new { notice.Title, notice.RegDate, notice.Content } })
            : Results.NotFound());

        // Asked before sign-in, so it takes no token.
        app.MapGet("/api/app/version", (int type) =>
            data.AppVersions.TryGetValue(type.ToString(), out var version) ? Results.Ok(new { data = new { version } })
            : Results.NotFound());

        return app;
    }

    private static IResult Page<T>(IEnumerable<T> items, int page, int size)
    {
        if (page < 1 || size < 1)
            return Results.BadRequest();
        var all = items.ToList();
        return Results.Ok(new
        {
            data = all.Skip((page - 1) * size).Take(size),
            pagination = new { totalElements = all.Count, totalPages = (all.Count + size - 1) / size }
        });
    }
}

public record SignIn(string UserId, string Password);

public record User(string UserId, string Password, string MemberType);

public record Access(string Pip, string Host, string UserName, string Password);

public record Notice(int No, string Title, string RegDate, string Content);

public record ServiceRow(string Owner, string SubId, string SrvType, string PayType, string? PubIp, string EndDate,
    string ConnectType, string ServiceEndedYn, Access Access)
{
    public object Public() => new { SubId, SrvType, PayType, PubIp, EndDate, ConnectType, ServiceEndedYn };
}

public record PortalData(Dictionary<string, string> AppVersions, List<User> Users, List<ServiceRow> Services, List<Notice> Notices);
