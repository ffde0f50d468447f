/*
 * Immutable records for a staff streamer's channel links, display consent, application answers and
 * contract status; only the channels record has behaviour.
 */
namespace EvsaNex.Core.Community;

public sealed record StaffStreamerChannels(string Twitch, string Youtube, string Kick, string Tiktok)
{
    /// <summary>
    /// Returns non-blank URLs paired with lowercase platform keys in fixed twitch, youtube, kick,
    /// tiktok order; for example, only Twitch and Kick set yields two pairs.
    /// </summary>
    public IReadOnlyList<(string Platform, string Url)> All() =>
        [.. new (string Platform, string Url)[] { ("twitch", Twitch), ("youtube", Youtube), ("kick", Kick), ("tiktok", Tiktok) }
            .Where(channel => !string.IsNullOrWhiteSpace(channel.Url))
            .Select(channel => (channel.Platform, channel.Url))];
}

public sealed record StaffStreamerConsent(
    bool Site,
    bool Launcher,
    bool InGame,
    string Wording,
    DateTimeOffset GivenAt);

public sealed record StaffStreamerApplication(
    string Games,
    string Schedule,
    string Audience,
    bool WantsDiscordSection);

public sealed record StaffStreamerContract(
    string State,
    DateTimeOffset RenewedAt,
    DateTimeOffset ValidUntil,
    int DaysLeft,
    DateTimeOffset? ExpiredAt,
    string LastDay);
