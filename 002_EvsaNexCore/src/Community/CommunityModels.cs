/*
 * Immutable records for Steam sign-in, token refresh and a community server status snapshot;
 * sealed records compare by field values.
 */
namespace EvsaNex.Core.Community;

public sealed record SignInChallenge(string State, DateTimeOffset ExpiresAt);

public sealed record SteamSignInRequest(IReadOnlyDictionary<string, string> Assertion, string Client);

public sealed record RefreshRequest(string InstallToken);

/// <summary>
/// Carries two tokens, each with its own expiry, so either can lapse without the other.
/// </summary>
public sealed record CommunitySession(
    string SteamId,
    string PublicId,
    string DisplayName,
    string Role,
    string SessionToken,
    DateTimeOffset SessionExpiresAt,
    string InstallToken,
    DateTimeOffset InstallTokenExpiresAt);

/// <summary>
/// PollSeconds is a plain int; no range is enforced here.
/// </summary>
public sealed record CommunityStatus(
    DateTimeOffset GeneratedAt,
    int PollSeconds,
    IReadOnlyList<CommunityServerStatus> Servers);
