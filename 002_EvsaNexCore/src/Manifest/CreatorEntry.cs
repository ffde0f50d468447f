/*
 * Immutable record of a creator's name, role, platform and optional links.
 */
namespace EvsaNex.Core.Manifest;

/// <summary>
/// Both URIs may be null; equality compares all five values.
/// </summary>
public sealed record CreatorEntry(
    string Name,
    string Role,
    string Platform,
    Uri? Url,
    Uri? AvatarUrl
);
