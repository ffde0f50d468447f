
namespace EvsaNex.Core.Manifest;

/// <summary>
/// Mod-list file for one season.
/// </summary>
public sealed record ModSet(
    string Id,
    string Label,
    Season Season,
    string WorkshopCollectionId,
    IReadOnlyList<ModEntry> Mods
);
