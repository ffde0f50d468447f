namespace EvsaNex.Core.Game;

/// <summary>
/// One write to a game config found while the game was running: which saved game it went into
/// and which file.
/// </summary>
public sealed record ConfigWrite(string Profile, string File, TimeSpan SinceWatchStart);
