namespace EvsaNex.Core.Api;

/// <summary>
/// The state of the fines for an in-game profile and since when it holds.
/// </summary>
public sealed record FinesReport(
    string ProfileKey,
    string State,
    DateTimeOffset? Since);
