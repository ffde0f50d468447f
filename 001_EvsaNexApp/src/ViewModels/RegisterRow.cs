namespace EvsaNex.App.ViewModels;

/// <summary>
/// One trip of the register, every column already a display string: the day, the route, the
/// cargo, the market, the distance, the revenue, the revenue per kilometre, the game and real
/// durations, the outcome with its chip tone, and the game duration the duration column sorts on.
/// </summary>
public sealed record RegisterRow(string When, string Route, string Cargo, string Market, string Distance,
    string Revenue, string PerKm, string Times, string Outcome, ChipTone Tone, string Duration);
