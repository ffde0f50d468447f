namespace EvsaNex.Core.Api;

/// <summary>
/// The in-game profile the player picked at the start, and when it was chosen.
/// </summary>
public sealed record MainProfileReport(
    string ProfileKey,
    DateTimeOffset? ChosenAt);
