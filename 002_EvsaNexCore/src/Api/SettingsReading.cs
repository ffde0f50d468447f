namespace EvsaNex.Core.Api;

/// <summary>
/// What the service read of a profile's in-game settings at one
/// moment: the content hash, its security level, whether it was
/// non-synchronized, and the fines from that settings file when available.
/// </summary>
public sealed record SettingsReading(
    string Hash,
    string Level,
    bool NonSynchronized,
    string? Fines = null);
