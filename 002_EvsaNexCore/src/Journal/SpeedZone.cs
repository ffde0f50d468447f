namespace EvsaNex.Core.Journal;

/// <summary>
/// One row of the permit card's speed bands: where it starts, its points and its fine.
/// </summary>
public sealed record SpeedRow(int From, int Points, long Fine, long? Fourth = null);

/// <summary>
/// One tab of the permit card: where great excess starts, the excess and optional
/// limit it covers, and its rows.
/// </summary>
public sealed record SpeedZone(
	int GreatExcessFrom,
	int UpToExcessKmh,
	int? UpToLimitKmh = null)
{
	/// <summary>
	/// Defaults to an empty list, so a zone without rows has no bands instead of null.
	/// </summary>
	public IReadOnlyList<SpeedRow> Rows { get; init; } = Array.Empty<SpeedRow>();
}
