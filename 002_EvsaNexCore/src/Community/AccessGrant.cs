/*
 * Records pairing a named file and SHA-256 with a token and expiry.
 */
namespace EvsaNex.Core.Community;

public sealed record AccessGrant(string Name, string Sha256, string Token, DateTimeOffset ExpiresAt);

public sealed record AccessGrants(IReadOnlyList<AccessGrant> Grants);
