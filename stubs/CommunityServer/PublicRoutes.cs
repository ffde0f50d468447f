// A stand-in for the community's server: the sign-in, the server status, the troubleshooting rules,
// and the unsigned manifest with the files it names. The Steam sign-in is NOT confirmed with Steam:
// the stand-in opens a session for the Steam id the forwarded assertion claims, once its state is
// one it issued.
using System.Globalization;
using System.Security.Cryptography;
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Troubleshoot;

namespace CommunityServer;

public static class Api
{
    /// <summary>A refusal as the client reads it: a 4xx status and <see cref="ApiErrorBody"/>.</summary>
    public static IResult Refuse(int status, string error, string? detail = null) =>
        Results.Json(new ApiErrorBody(error, detail), statusCode: status);

    public static IResult NotFound(string error, string? detail = null) => Refuse(StatusCodes.Status404NotFound, error, detail);

    public static IResult Conflict(string error, string? detail = null) => Refuse(StatusCodes.Status409Conflict, error, detail);

    public static IResult Invalid(string error, string? detail = null) => Refuse(StatusCodes.Status400BadRequest, error, detail);

    public static IResult Forbidden(string error, string? detail = null) => Refuse(StatusCodes.Status403Forbidden, error, detail);

    /// <summary>The driver the account filter let through.</summary>
    public static Driver Me(this HttpContext context) => (Driver)context.Items[nameof(Driver)]!;

    public static string Token() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));

    /// <summary>The driver whose session token the request carries, while it is good.</summary>
    public static Driver? Bearer(Community community, HttpContext context, DateTimeOffset now)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal)
               && community.Sessions.TryGetValue(header["Bearer ".Length..], out var session) && session.ExpiresAt > now
            ? community.Drivers.FirstOrDefault(driver => driver.SteamId == session.SteamId)
            : null;
    }

    public static CommunitySession Open(Community community, Driver driver, DateTimeOffset now, Session? renewed = null)
    {
        var session = new Session(driver.SteamId, Token(), now + Community.SessionLife,
            renewed?.InstallToken ?? Token(), renewed?.InstallExpiresAt ?? now + Community.InstallLife);
        community.Sessions[session.Token] = session;
        return new CommunitySession(driver.SteamId, driver.PublicId, driver.Name, driver.Role, session.Token,
            session.ExpiresAt, session.InstallToken, session.InstallExpiresAt);
    }
}

public static class PublicRoutes
{
    private const string ServerName = "Serveur de démonstration";
    private const int QueryPort = 27016;
    private const string ModFile = "mods/evsanex-placeholder.scs";
    private const string NotesFile = "notes/notes-demo.txt";
    private const string PosterFile = "affiches/affiche-demo.png";

    public static void Map(WebApplication app, RouteGroupBuilder open, Community community)
    {
        open.MapPost("auth/challenge", () =>
        {
            var state = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            var expires = DateTimeOffset.UtcNow.AddMinutes(CommunityFacts.SteamSignInMinutes);
            community.Challenges[state] = expires;
            return Results.Ok(new SignInChallenge(state, expires));
        });
        open.MapPost("auth/steam", (SteamSignInRequest request) =>
        {
            var now = DateTimeOffset.UtcNow;
            if (!request.Assertion.TryGetValue(SteamOpenId.StateParameter, out var state)
                || !community.Challenges.Remove(state, out var expires) || expires < now)
                return Api.Invalid("state_unknown");
            // Steam is not asked to confirm the assertion: the id it claims is taken as it is.
            if (!request.Assertion.TryGetValue("openid.claimed_id", out var claimed)
                || !SteamOpenId.TryParseClaimedId(claimed, out var steamId))
                return Api.Invalid("steam_refused");
            var driver = community.SignIn(steamId.ToString(CultureInfo.InvariantCulture), now);
            return Results.Ok(Api.Open(community, driver, now));
        });
        open.MapPost("auth/refresh", (RefreshRequest request) =>
        {
            var now = DateTimeOffset.UtcNow;
            var held = community.Sessions.Values.Where(session => session.InstallToken == request.InstallToken).ToList();
            var driver = held.FirstOrDefault() is { } last && last.InstallExpiresAt > now
                ? community.Drivers.FirstOrDefault(known => known.SteamId == last.SteamId)
                : null;
            if (driver is null)
                return Api.Refuse(StatusCodes.Status401Unauthorized, "signed_out");
            foreach (var session in held)
                community.Sessions.Remove(session.Token);
            driver.LastSeen = now;
            return Results.Ok(Api.Open(community, driver, now, held[0]));
        });
        open.MapPost("auth/sign-out", (RefreshRequest request) =>
        {
            foreach (var session in community.Sessions.Values.Where(session => session.InstallToken == request.InstallToken).ToList())
                community.Sessions.Remove(session.Token);
            return Results.Ok();
        });

        open.MapGet("status", () =>
        {
            var now = DateTimeOffset.UtcNow;
            var online = community.Sessions.Values.Where(session => session.ExpiresAt > now).Select(session => session.SteamId)
                .Distinct().Select(id => community.Drivers.FirstOrDefault(driver => driver.SteamId == id)).OfType<Driver>()
                .Select(driver => new ApiPlayer(driver.Name, Math.Round((now - driver.LastSeen).TotalSeconds))).ToList();
            return Results.Ok(new CommunityStatus(now, 30,
            [
                new CommunityServerStatus(Community.ServerId, ServerName, "127.0.0.1", QueryPort, true, online.Count, 64,
                    "Montréal", string.Empty, null, "1.57", now, 0, online, [],
                    [.. Enumerable.Range(1, 6).Select(step => new ApiSample(now.AddMinutes(-5 * step), online.Count))]),
            ]));
        });
        // The rules Core ships, so the feed reads a text it accepts.
        open.MapGet("troubleshooting-rules", () => Results.Stream(
            typeof(TroubleshootRulesFeed).Assembly.GetManifestResourceStream("EvsaNex.Core." + TroubleshootRulesFeed.CachedFile)!,
            "application/json"));

        var files = new[] { ModFile, NotesFile, PosterFile }.ToDictionary(file => file, Pinned);
        app.MapGet("/manifest.json", (HttpRequest request) => Results.Json(Manifest(request, files, community)));
        foreach (var (file, type) in new[] { (ModFile, "application/zip"), (NotesFile, "text/plain; charset=utf-8"), (PosterFile, "image/png") })
            app.MapGet("/" + file, () => Results.File(Path.Combine(AppContext.BaseDirectory, file), type));
    }

    /// <summary>A file beside the program, with its true size and SHA-256.</summary>
    private static (string Sha256, long SizeBytes) Pinned(string file)
    {
        var bytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, file));
        return (Convert.ToHexStringLower(SHA256.HashData(bytes)), bytes.LongLength);
    }

    /// <summary>The manifest as <c>ManifestParser</c> reads it, its addresses taken from the request's own host.</summary>
    private static object Manifest(HttpRequest request, Dictionary<string, (string Sha256, long SizeBytes)> files, Community community)
    {
        var origin = $"{request.Scheme}://{request.Host}/";
        var zone = EventTimes.FindZone(EventTimes.DefaultTimeZone)!;
        string Local(DateTimeOffset moment) =>
            TimeZoneInfo.ConvertTime(moment, zone).ToString("yyyy-MM-dd'T'HH:mm", CultureInfo.InvariantCulture);
        object Pin(string file) => new { file, sha256 = files[file].Sha256, sizeBytes = files[file].SizeBytes };
        return new
        {
            schemaVersion = 1,
            serial = 1,
            communityName = "Communauté de démonstration",
            apiUrl = origin,
            game = new { requiredVersion = "1.57", maxConvoySize = 64 },
            servers = new[] { new { name = ServerName, host = "127.0.0.1", queryPort = QueryPort, maxPlayers = 64, description = "Le serveur du convoi." } },
            mods = new[]
            {
                new
                {
                    name = "Mod de démonstration", version = "1.0", source = "direct", fileName = Path.GetFileName(ModFile),
                    url = origin + ModFile, sha256 = files[ModFile].Sha256, sizeBytes = files[ModFile].SizeBytes,
                },
            },
            news = new[]
            {
                new
                {
                    date = DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    title = "Bienvenue sur le serveur de démonstration",
                    text = "Un mod à installer, un marathon en cours et un dorlavan au calendrier.",
                    notes = Pin(NotesFile),
                    image = Pin(PosterFile),
                },
            },
            events = new[]
            {
                new
                {
                    title = "Marathon du Fleuve", start = Local(community.EventStart), end = Local(community.EventEnd),
                    timeZone = EventTimes.DefaultTimeZone, description = "Une semaine de livraisons le long du fleuve.", server = ServerName,
                },
            },
        };
    }
}
