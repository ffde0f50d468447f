/*
 * Immutable records that carry an access decision with its Steam, Discord and terms parts, plus
 * request bodies for accepting terms and for a file grant.
 */
using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Community;

public sealed record AccessSteamView(string PublicId, string DisplayName);

public sealed record AccessDiscordView(bool Linked, bool RoleOk, DateTimeOffset? CheckedAt, bool Fresh);

public sealed record AccessTermsView(int Required, int Accepted, DateTimeOffset? AcceptedAt);

public sealed record AccessView(
    bool Allowed, string Reason, AccessSteamView Steam,
    AccessDiscordView Discord, AccessTermsView Terms,
    bool PublicDownloads)
{
    /// <summary>
    /// Not a constructor parameter, so it is set only through an object initializer; left unset, it
    /// is an empty array rather than null.
    /// </summary>
    public IReadOnlyList<OptionalModFile> OptionalMods { get; init; } =
        Array.Empty<OptionalModFile>();
}

public sealed record OptionalModFile(string Name, long SizeBytes, string Sha256);

public sealed record AccessTermsRequest(int Version, bool SixteenOrOlder);

public sealed record AccessGrantFile(string Name, string Sha256);

public sealed record AccessGrantRequest(IReadOnlyList<AccessGrantFile> Files);
