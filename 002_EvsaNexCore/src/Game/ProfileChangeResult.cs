using EvsaNex.Core.Settings;

namespace EvsaNex.Core.Game;

/// <summary>
/// The outcome of a profile change, with the settings as they stand once it is done.
/// </summary>
public sealed record ProfileChangeResult(
    ProfileChangeOutcome Outcome,
    AppSettings Settings);
