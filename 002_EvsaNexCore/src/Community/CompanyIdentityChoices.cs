using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

/// <summary>
/// Hex is kept as given, with a French and an English label.
/// </summary>
public sealed record CompanyColour(string Id, string Hex, string Fr, string En);

public sealed record CompanyEmblem(string Id, string Fr, string En, string Path);

/// <summary>
/// Contains, Words and Tags are separate lists of reserved name hints.
/// </summary>
public sealed record CompanyReserved(
    IReadOnlyList<string> Contains, IReadOnlyList<string> Words, IReadOnlyList<string> Tags);

/// <summary>
/// The shared set of company-identity choices: colour palette, emblems and reserved name hints.
/// </summary>
public sealed record CompanyIdentityChoices(
    int Version, IReadOnlyList<CompanyColour> Palette,
    IReadOnlyList<CompanyEmblem> Emblems, CompanyReserved Reserved);
