/*
 * Sends workshop item ids as form fields to one of two Steam Web API endpoints and turns the JSON
 * reply into file records or into a list of item ids. Both fetch methods go through PostAsync,
 * which returns the raw body, and then through a public parser. Each parser reads only the objects
 * under "response" and then the named array, and skips any entry whose result is not the OK value.
 * A malformed or unexpected reply gives an empty list rather than an exception.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Workshop;

/// <summary>
/// The two public Steam endpoints the subscriber needs, read with POST. They need no key and no
/// login.
/// </summary>
public sealed class WorkshopApi
{
    /// <summary>The last second a <see cref="DateTimeOffset"/> can hold.</summary>
    /// <remarks>A steam answer dated past it cannot be turned into a date and is read as unknown.</remarks>
    private static readonly long LatestUnixSeconds = DateTimeOffset.MaxValue.ToUnixTimeSeconds();

    /// <summary>
    /// Supplied by the caller and never disposed here, so one client can be shared.
    /// </summary>
    private readonly HttpClient _http;
    private const string FileDetailsUrl =
        "https://api.steampowered.com/ISteamRemoteStorage/GetPublishedFileDetails/v1/";
    private const string CollectionDetailsUrl =
        "https://api.steampowered.com/ISteamRemoteStorage/GetCollectionDetails/v1/";
    private const int ResultOk = 1;

    public WorkshopApi(HttpClient http) => _http = http;

    public async Task<IReadOnlyList<WorkshopFileInfo>> GetFileDetailsAsync(
        IReadOnlyCollection<string> ids,
        CancellationToken cancellation)
    {
        // An empty request returns at once and sends nothing.
        if (ids.Count == 0)
            return [];
        var doc = await PostAsync(FileDetailsUrl, "itemcount", ids, cancellation)
            .ConfigureAwait(false);
        return ParseFileDetails(doc);
    }

    public async Task<IReadOnlyList<string>> GetCollectionItemsAsync(
        string collectionId,
        CancellationToken cancellation)
    {
        var doc = await PostAsync(
                CollectionDetailsUrl,
                "collectioncount",
                new[] { collectionId },
                cancellation)
            .ConfigureAwait(false);
        return ParseCollectionItems(doc);
    }

    // The parsers are public and side-effect free so they are testable on a saved response.

    public static IReadOnlyList<WorkshopFileInfo> ParseFileDetails(string json)
    {
        var result = new List<WorkshopFileInfo>();
        foreach (var item in ResponseArray(json, "publishedfiledetails"))
        {
            if (!IsOk(item))
                continue;
            var id = ReadText(item, "publishedfileid");
            if (id is null || id.Length == 0)
                continue;
            // NumberStyles.None accepts plain digits only, so "1024" gives 1024, while "-5", " 7"
            // or a missing field fail and leave size at 0.
            long.TryParse(
                ReadText(item, "file_size"), NumberStyles.None, CultureInfo.InvariantCulture, out var size);
            // A zero or out-of-range date is left unknown: FromUnixTimeSeconds would throw past the
            // largest date it can hold.
            var updated = ReadWhole(item, "time_updated") is > 0 and var seconds && seconds <= LatestUnixSeconds
                ? DateTimeOffset.FromUnixTimeSeconds(seconds)
                : (DateTimeOffset?)null;
            // The bool result is not checked; whatever the out value holds is stored as the
            // preview.
            SteamProfile.IsSteamImage(ReadText(item, "preview_url"), out var preview);
            // A missing or non-text title falls back to the id, so every record has a display
            // name.
            result.Add(new WorkshopFileInfo(id, ReadText(item, "title") ?? id, size, updated, preview));
        }
        return result;
    }

    public static IReadOnlyList<string> ParseCollectionItems(string json)
    {
        var result = new List<string>();
        foreach (var item in ResponseArray(json, "collectiondetails"))
        {
            if (!IsOk(item) || !item.TryGetProperty("children", out var children) ||
                children.ValueKind != JsonValueKind.Array)
                continue;
            // Children with no integer sortorder sort last through long.MaxValue, and OrderBy is
            // stable, so sortorders 2, 1 and none come out as 1, 2, none. Only non-empty all-digit
            // ids are kept.
            result.AddRange(children
                .EnumerateArray()
                .OrderBy(child => ReadWhole(child, "sortorder") ?? long.MaxValue)
                .Select(child => ReadText(child, "publishedfileid"))
                .Where(id => id is { Length: > 0 } && id.All(char.IsAsciiDigit)));
        }
        return result;
    }

    private async Task<string> PostAsync(
        string url,
        string countField,
        IReadOnlyCollection<string> ids,
        CancellationToken cancellation)
    {
        // For two ids a and b the form becomes itemcount=2, publishedfileids[0]=a,
        // publishedfileids[1]=b. A repeated id gets its own index.
        var fields = new Dictionary<string, string>
        {
            [countField] = ids.Count.ToString(CultureInfo.InvariantCulture),
        };
        var index = 0;
        foreach (var id in ids)
            fields[$"publishedfileids[{index++}]"] = id;
        using var content = new FormUrlEncodedContent(fields);
        using var response = await _http.PostAsync(url, content, cancellation).ConfigureAwait(false);
        // A non-success status throws here, before the body is read.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync(cancellation).ConfigureAwait(false);
    }

    private static List<JsonElement> ResponseArray(string json, string name)
    {
        try
        {
            // The document is disposed when this method returns, so each element is cloned first;
            // without Clone the returned elements would point into released memory.
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.ValueKind == JsonValueKind.Object &&
                   doc.RootElement.TryGetProperty("response", out var response) &&
                   response.ValueKind == JsonValueKind.Object &&
                   response.TryGetProperty(name, out var array) &&
                   array.ValueKind == JsonValueKind.Array
                ? array.EnumerateArray()
                    .Where(item => item.ValueKind == JsonValueKind.Object)
                    .Select(item => item.Clone())
                    .ToList()
                : [];
        }
        catch (JsonException)
        {
            // Only a JSON syntax error lands here; a valid reply of the wrong shape already gave
            // an empty list above.
            return [];
        }
    }

    /// <summary>
    /// The result field must be an integer equal to ResultOk; a missing field or a string "1"
    /// counts as not OK.
    /// </summary>
    private static bool IsOk(JsonElement item) => ReadWhole(item, "result") == ResultOk;

    /// <summary>
    /// Only JSON numbers that fit in a long are read; a string "5", 1.5 or a value past
    /// long.MaxValue gives null.
    /// </summary>
    private static long? ReadWhole(JsonElement item, string name) =>
        item.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.Number &&
        value.TryGetInt64(out var number)
            ? number
            : null;

    // A number is read as its raw text, so a value written either as a string or as a number reads
    // the same.
    private static string? ReadText(JsonElement item, string name) =>
        item.TryGetProperty(name, out var value)
            ? value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.GetRawText(),
                _ => null,
            }
            : null;
}
