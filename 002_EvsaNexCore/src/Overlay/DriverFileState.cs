using System.Globalization;

namespace EvsaNex.Core.Overlay;

/// <summary>
/// Which page of the driver's file the deck is showing: the roster, the player's own page,
/// or a hired driver's page by the rank the roster shows.
/// </summary>
/// <remarks>
/// A value and nothing else: no view model, no clock. The deck turns state into glyphs;
/// this only says where the back row goes and when a page falls back to the roster.
/// </remarks>
public readonly record struct DriverFileState(DriverFileKind Kind, int Index)
{
    /// <summary>The table itself.</summary>
    public static DriverFileState Roster => default;

    /// <summary>Who sits in the cabin; there is only ever one.</summary>
    public static DriverFileState Mine => new(DriverFileKind.Mine, 0);

    /// <summary>A driver somebody hired, by the rank the roster shows.</summary>
    public static DriverFileState Hired(int index) => new(DriverFileKind.Hired, index);

    /// <summary>Whether the table itself is on screen.</summary>
    public bool IsRoster => Kind == DriverFileKind.Roster;

    /// <summary>Back goes up one level: anywhere else returns to the roster.</summary>
    public DriverFileState Back() => Roster;

    /// <summary>The roster re-dealt; a hired driver's page whose rank is no longer there lands back on it.</summary>
    public DriverFileState Resolve(int hiredCount) => Kind == DriverFileKind.Hired && (Index < 0 || Index >= hiredCount) ? Roster : this;

    /// <summary>A stable key for the pane, which animates to a new child whenever this text changes.</summary>
    /// <remarks>
    /// Hired drivers are keyed by rank.
    /// </remarks>
    public string Key => Kind switch
    {
        DriverFileKind.Mine => "mine",
        DriverFileKind.Hired => $"hired:{Index}",
        _ => "roster"
    };

    /// <summary>The inverse of <see cref="Key"/>; anything unrecognised is the roster.</summary>
    public static DriverFileState Parse(string key) => key switch
    {
        "mine" => Mine,
        not null when key.StartsWith("hired:", StringComparison.Ordinal)
            && int.TryParse(key.AsSpan(6), NumberStyles.None, CultureInfo.InvariantCulture, out int index) => Hired(index),
        _ => Roster
    };
}
