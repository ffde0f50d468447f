namespace EvsaNex.Core.Manifest;

/// <summary>
/// Selection of the news shown in a popup box of the launcher.
///
/// Never two boxes at once: the first news of the bulletin marked as a popup and not yet
/// acknowledged is shown, and once acknowledged it is never shown again.
/// </summary>
public static class NewsPopups
{
    /// Maximum number of acknowledged keys kept: the oldest are dropped first.
    public const int RememberedLimit = 100;

    /// Key of a news: its date and its title.
    public static string KeyOf(NewsItem item)
    {
        // Two news with the same date and title share one key, so acknowledging one hides the
        // other too.
        return item.Date + "|" + item.Title;
    }

    /// News to show: the first one in the bulletin marked `Popup` that is not already
    /// acknowledged (<paramref name="acknowledged"/>).
    public static NewsItem? ToShow(IEnumerable<NewsItem> news, IReadOnlyCollection<string> acknowledged)
    {
        // Only one popup at a time: the later unacknowledged ones wait for the following displays.
        return news.FirstOrDefault(item => item.Popup && !acknowledged.Contains(KeyOf(item)));
    }

    /// Acknowledged keys after a display: the popups of the current bulletin go to the end of
    /// the list, which is limited to <see cref="RememberedLimit"/>.
    public static IReadOnlyList<string> Acknowledge(IEnumerable<NewsItem> news, IReadOnlyCollection<string> acknowledged)
    {
        // Every popup of the bulletin is acknowledged at once, not only the one that was shown.
        List<string> current = news.Where(item => item.Popup).Select(KeyOf).Distinct().ToList();
        // Keys already known are moved to the end so they count as the newest and are dropped
        // last.
        List<string> merged = acknowledged.Where(key => !current.Contains(key)).Concat(current).ToList();
        // For example 105 merged keys keep the last 100, so the 5 oldest are dropped.
        return merged.Skip(Math.Max(0, merged.Count - RememberedLimit)).ToList();
    }
}
