namespace EvsaNex.App.ViewModels;

/// <summary>
/// Labelled statistic tile.
/// </summary>
public sealed record StatTile(string Label, string Value, string? Detail = null);
