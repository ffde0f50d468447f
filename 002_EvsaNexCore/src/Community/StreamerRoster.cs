namespace EvsaNex.Core.Community;

/// <summary>One authorised streamer (spec §6.6, §9.1).</summary>
/// <remarks>
/// <paramref name="ChannelUrl"/> is taken to be safe already (spec §5.1).
/// <paramref name="Channels"/> defaults to <c>null</c> for callers that name
/// only the channel above.
/// </remarks>
public sealed record CommunityStreamer(
    string Id, string DisplayName, string Platform, Uri ChannelUrl,
    IReadOnlyList<string> Languages,
    IReadOnlyList<CommunityChannel>? Channels = null,
    DateOnly? ValidUntil = null)
{
    /// <summary>Where the last-day boundary is drawn (spec §11.1: one zone).</summary>
    public const string DayZone = "America/Toronto";

    /// <summary>
    /// The fallback is a fixed UTC−4 offset with no daylight saving, so in winter it draws the day
    /// boundary an hour off.
    /// </summary>
    private static readonly Lazy<TimeZoneInfo> Zone = new(() =>
        EvsaNex.Core.Manifest.EventTimes.FindZone(DayZone)
        ?? TimeZoneInfo.CreateCustomTimeZone("quebec", TimeSpan.FromHours(-4), "quebec", "quebec"));

    /// <summary>
    /// The streamer's channels, or the single channel above when none are listed (spec §9.2).
    /// </summary>
    public IReadOnlyList<CommunityChannel> AllChannels =>
        Channels is { Count: > 0 } several
            ? several
            : [new CommunityChannel(Platform, ChannelUrl)];

    /// <summary>The Québec calendar day this moment falls on.</summary>
    /// <remarks>A day, not an instant (spec §9.4).</remarks>
    public static DateOnly QuebecDay(DateTimeOffset moment) =>
        DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(moment, Zone.Value).DateTime);

    /// <summary>Whether the deal stands at this moment -- the claim the card carries.</summary>
    public bool IsCurrent(DateTimeOffset now) =>
        ValidUntil is { } last ? QuebecDay(now) <= last : true;
}

/// <summary>One receipt location: where the streamer will be (spec §9.2).</summary>
public sealed record CommunityChannel(string Platform, Uri Url);
