using EvsaNex.Core.Game;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// The game values the app needs from the index (index.json): required game version,
/// maximum convoy size and the settings to sync.
/// </summary>
public sealed record GameRequirements(string RequiredVersion, int MaxConvoySize)
{
    /// <summary>
    /// Settings to sync; when the index sets none, this falls back to ConvoySync.Default instead of
    /// an empty list.
    /// </summary>
    public IReadOnlyList<ConvoySetting> Sync { get; init; } = ConvoySync.Default;
}
