namespace EvsaNex.Core.Api;

/// <summary>
/// One session as the service recorded it: when it started and
/// when it ended, whether its end went unseen, every in-game profile
/// read, and which profile the player actually drove when known.
/// </summary>
public sealed record DrivingSessionReport(
    string Id,
    DateTimeOffset? StartedAt,
    DateTimeOffset? EndedAt,
    bool EndUnseen,
    IReadOnlyList<ProfileSettingsReport> Profiles,
    string? DrivenProfileKey = null);
