namespace EvsaNex.Core.Journal;

/// <summary>
/// One offence class the journal recognises. Points and fine only count when the journal had
/// to derive the offence itself; otherwise the game has already billed it.
/// </summary>
public sealed record OffenceRule(string Label, int Points, long Fine, string Source = "game")
{
    /// <summary>
    /// Case-sensitive exact match against the default, so "Game" or null counts as journal-derived.
    /// </summary>
    public bool IsFromGame => Source == "game";
}
