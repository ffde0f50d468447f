namespace EvsaNex.Core.Journal;

/// <summary>
/// The trip in hand: the job under way, the game minute it started and its
/// drive figures.
/// </summary>
public sealed class OpenTrip
{
    public long StartGameMinute { get; set; }
    public ActiveJob Job { get; set; } = new();
    /// <summary>
    /// Kept separate from the day figures, so a trip running across midnight still carries its own
    /// totals.
    /// </summary>
    public DriveFigures Figures { get; set; } = new();
}
