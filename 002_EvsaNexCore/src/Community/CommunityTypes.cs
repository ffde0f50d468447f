using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

public sealed record InviteRequest(string DisplayName, string PublicId);
public sealed record KickRequest(string PublicId);
public sealed record CompanyIdentityRequest(string Colour, string Emblem);
public sealed record CompanyRenameRequest(string Name, string Tag);
public sealed record CompanyRoleRequest(string Role);
/// <summary>
/// Body of a sharing change. <paramref name="ConsentVersion"/> is optional.
/// </summary>
public sealed record SharingRequest(bool Sharing, int? ConsentVersion = null);
/// <summary>
/// The compiler-generated ToString of a record prints every property, so formatting or logging this
/// value includes the password.
/// </summary>
public sealed record ServerPasswordView(string ServerId, string Password);
/// <summary>
/// One entry in ApiErrorBody.Candidates, listing a player that matched the failed request.
/// </summary>
public sealed record PlayerCandidate(string PublicId, string DisplayName, string CompanyTag);

/// <summary>
/// Error body for API failures. <see cref="Error"/> identifies the failure;
/// <see cref="Detail"/> is informational.
/// </summary>
public sealed record ApiErrorBody(
    string Error,
    string? Detail = null,
    IReadOnlyList<PlayerCandidate>? Candidates = null,
    int? RetryAfterSeconds = null,
    // The request field the error refers to; omitted from JSON when null.
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Field = null);

/// <summary>
/// Empty request/response body.
/// </summary>
public sealed record EmptyBody;
