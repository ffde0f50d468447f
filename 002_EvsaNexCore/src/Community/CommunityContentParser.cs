/*
 * Validates a JSON community content document and builds CommunityContent from it. Parse first
 * checks the document as a whole: its size, schema version 1, a revision of at least 1, and a
 * streamers array of at most 200 entries. It then reads each entry with ReadStreamer. An invalid
 * entry is only counted as skipped, but a repeated id rejects the whole document. Only streamers
 * whose consent.launcher is true reach the result. Failures, including JSON syntax errors, come
 * back as null content with a short reason.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace EvsaNex.Core.Community;

public static partial class CommunityContentParser
{
    public const int SchemaVersion = 1;
    public const int MaxBytes = 1_048_576;
    public const int MaxStreamers = 200;
    public const int DisplayNameMinLength = 2;
    public const int DisplayNameMaxLength = 24;

    /// <summary>
    /// Keys are the accepted platform values, matched case-sensitively. Each key maps to the hosts
    /// allowed in that platform's channel URLs. The number of keys, four, also caps how many
    /// channels one streamer can have.
    /// </summary>
    private static readonly Dictionary<string, string[]> PlatformHosts = new(StringComparer.Ordinal)
    {
        ["twitch"] = ["twitch.tv", "www.twitch.tv"],
        ["youtube"] = ["youtube.com", "www.youtube.com"],
        ["kick"] = ["kick.com", "www.kick.com"],
        ["tiktok"] = ["tiktok.com", "www.tiktok.com"],
    };

    private static readonly string[] KnownLanguages = ["fr", "en"];

    /// <summary>
    /// Length is checked before the regex. For example, "A" fails on length alone, while "Jo"
    /// passes because both characters are in the allowed set.
    /// </summary>
    public static bool IsDisplayName([NotNullWhen(true)] string? name)
    {
        return name is not null
               && name.Length is >= DisplayNameMinLength and <= DisplayNameMaxLength
               && DisplayText().IsMatch(name);
    }

    public static bool IsDisplayText([NotNullWhen(true)] string? text) =>
        text is not null && text.Length > 0 && DisplayText().IsMatch(text);

    public static bool IsChannelOn(string? platform, string? channel, [NotNullWhen(true)] out Uri? url)
    {
        url = null;
        return platform is not null && PlatformHosts.TryGetValue(platform, out var hosts)
            && channel is not null && ChannelUrl().IsMatch(channel)
            && Uri.TryCreate(channel, UriKind.Absolute, out url)
            && url.Scheme == Uri.UriSchemeHttps
            && hosts.Contains(url.Host, StringComparer.OrdinalIgnoreCase)
            && url.IsDefaultPort && url.UserInfo.Length == 0;
    }

    public static (CommunityContent? content, string? reason) Parse(ReadOnlySpan<byte> bytes, bool isSigned)
    {
        // The size is checked before ToArray copies the span, so an oversized input is never
        // copied.
        if (bytes.Length > MaxBytes) return (null, "too large");
        try
        {
            // Nesting deeper than 16 levels throws a JsonException, which the catch below turns
            // into a "not JSON" reason.
            using var document = JsonDocument.Parse(bytes.ToArray(),
                new JsonDocumentOptions { MaxDepth = 16 });
            var root = document.RootElement;
            // schemaVersion must be a JSON number that fits in an int and equals 1. A string "1"
            // is rejected.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("schemaVersion", out var schema)
                || schema.ValueKind != JsonValueKind.Number
                || !schema.TryGetInt32(out var schemaVersion) || schemaVersion != SchemaVersion)
                return (null, "schemaVersion is not 1");
            if (!root.TryGetProperty("revision", out var revisionElement)
                || revisionElement.ValueKind != JsonValueKind.Number
                || !revisionElement.TryGetInt32(out var revision) || revision < 1)
                return (null, "revision missing or below 1");
            if (!root.TryGetProperty("streamers", out var list) || list.ValueKind != JsonValueKind.Array)
                return (null, "streamers missing");
            // The count is checked before any entry is read, so 201 entries reject the document
            // even if most of them would be skipped.
            if (list.GetArrayLength() > MaxStreamers) return (null, "too many streamers");

            var known = new List<(CommunityStreamer streamer, bool agreedToLauncher)>();
            var skipped = 0;
            foreach (var item in list.EnumerateArray())
            {
                // ReadStreamer's reason is discarded here. Invalid entries only raise the skipped
                // count.
                var (streamer, _) = ReadStreamer(item);
                if (streamer is null) { skipped++; continue; }
                // The duplicate check covers every valid entry, including those without launcher
                // consent. Two entries with id "s-1" reject the document with "streamer id s-1
                // twice".
                if (known.Any(entry => entry.streamer.Id == streamer.Id))
                    return (null, $"streamer id {streamer.Id} twice");
                known.Add((streamer, AgreedToLauncher(item)));
            }

            // Filtering happens after the duplicate check. Entries dropped for lacking consent are
            // not counted in skipped.
            var shown = known.Where(entry => entry.agreedToLauncher)
                .Select(entry => entry.streamer)
                .ToArray();
            return (new CommunityContent(revision, shown, isSigned, skipped), null);
        }
        catch (JsonException failure)
        {
            return (null, "not JSON: " + failure.Message);
        }
    }

    /// <summary>
    /// Fields are checked in a fixed order, and the first one that fails names the reason.
    /// </summary>
    private static (CommunityStreamer? streamer, string? reason) ReadStreamer(JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object) return (null, "not an object");
        var id = Text(item, "id");
        var name = Text(item, "displayName");
        var platform = Text(item, "platform");
        var primaryChannel = Text(item, "channelUrl");
        if (id is null || !Id().IsMatch(id)) return (null, "id");
        if (!IsDisplayName(name)) return (null, "displayName");
        if (platform is null || !PlatformHosts.ContainsKey(platform))
            return (null, "platform");
        if (!IsChannelOn(platform, primaryChannel, out var primaryUrl))
            return (null, "channelUrl");
        // languages must be a non-empty array of known codes with no repeats. For example,
        // ["fr","fr"] rejects the entry.
        if (!item.TryGetProperty("languages", out var languages)
            || languages.ValueKind != JsonValueKind.Array || languages.GetArrayLength() == 0)
            return (null, "languages");
        var codes = new List<string>();
        foreach (var language in languages.EnumerateArray())
        {
            if (language.ValueKind != JsonValueKind.String
                || language.GetString() is not { } lang || !KnownLanguages.Contains(lang)
                || codes.Contains(lang)) return (null, "languages");
            codes.Add(lang);
        }
        // consent.site must be a boolean, but its value is not used here. This check also
        // guarantees that consent is an object, which AgreedToLauncher relies on.
        if (!item.TryGetProperty("consent", out var consent)
            || consent.ValueKind != JsonValueKind.Object
            || !consent.TryGetProperty("site", out var site)
            || site.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
            return (null, "consent.site");
        // The primary channel is always first. Invalid extra channels are silently ignored, and
        // extra channels are deduplicated by URL.
        var channels = new List<CommunityChannel> { new(platform, primaryUrl) };
        if (item.TryGetProperty("channels", out var extra)
            && extra.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in extra.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object
                    || !IsChannelOn(Text(entry, "platform"), Text(entry, "url"),
                        out var channelUrl)) continue;
                var channelPlatform = Text(entry, "platform");
                if (channelPlatform is not null
                    && !channels.Any(known => known.Url == channelUrl)
                    && channels.Count < PlatformHosts.Count)
                    channels.Add(new CommunityChannel(channelPlatform, channelUrl));
            }
        }
        // If validUntil is absent or null, the result is null. A yyyy-MM-dd string becomes that
        // date. Any other value, such as a number or a string with month 13, becomes
        // DateOnly.MinValue instead of rejecting the entry.
        DateOnly? validUntil = null;
        if (item.TryGetProperty("validUntil", out var stamp)
            && stamp.ValueKind != JsonValueKind.Null)
            validUntil = stamp.ValueKind == JsonValueKind.String
                && DateOnly.TryParseExact(stamp.GetString(), "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var date)
                ? date
                : DateOnly.MinValue;
        return (new CommunityStreamer(id, name, platform, primaryUrl, codes,
            channels, validUntil), null);
    }

    /// <summary>
    /// This is called only after ReadStreamer succeeded, so consent is known to be an object and
    /// TryGetProperty on it cannot throw. Only a JSON true counts as agreement.
    /// </summary>
    private static bool AgreedToLauncher(JsonElement item) =>
        item.TryGetProperty("consent", out var consent)
        && consent.TryGetProperty("launcher", out var launcher)
        && launcher.ValueKind == JsonValueKind.True;

    /// <summary>
    /// Returns null for a missing property and for any value that is not a JSON string.
    /// </summary>
    private static string? Text(JsonElement item, string name) =>
        item.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// An id is "s-" followed by 1 to 12 digits, for example "s-42".
    /// </summary>
    [GeneratedRegex("^s-[0-9]{1,12}$", RegexOptions.CultureInvariant)]
    private static partial Regex Id();

    /// <summary>
    /// Allows ASCII letters and digits, French accented letters and ligatures, space, and a small
    /// set of punctuation. Any other character, such as a tab, fails the match.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9ÀÂÄÇÉÈÊËÎÏÔÖÙÛÜŸàâäçéèêëîïôöùûüÿŒœÆæ '’.,&!?:()+\-]+$",
        RegexOptions.CultureInvariant)]
    private static partial Regex DisplayText();

    /// <summary>
    /// The path allows 1 to 80 characters from a fixed set. Because "?" and "#" are not in that
    /// set, URLs with a query or fragment never match.
    /// </summary>
    [GeneratedRegex(@"^https://(www\.)?(twitch\.tv|youtube\.com|kick\.com|tiktok\.com)/[A-Za-z0-9_@./-]{1,80}$",
        RegexOptions.CultureInvariant)]
    private static partial Regex ChannelUrl();
}
