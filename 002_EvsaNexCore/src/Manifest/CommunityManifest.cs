using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// Members after the positional ones default to empty lists, so an older manifest missing them
/// still yields empty collections rather than null.
/// </summary>
public sealed record CommunityManifest(
    int SchemaVersion,
    string CommunityName,
    Uri? Website,
    GameRequirements Game,
    IReadOnlyList<NewsItem> News,
    IReadOnlyList<ServerEntry> Servers,
    IReadOnlyList<ModEntry> Mods)
{
    public Uri? Discord { get; init; }
    public Uri? Rules { get; init; }
    public string? WorkshopCollectionId { get; init; }
    public IReadOnlyList<CreatorEntry> Creators { get; init; } = Array.Empty<CreatorEntry>();
    public Uri? ApiUrl { get; init; }
    public IReadOnlyList<ModSet> ModSets { get; init; } = Array.Empty<ModSet>();

    /// <summary>
    /// Not read by any member shown here.
    /// </summary>
    public long Serial { get; init; }

    public MusicTrack? Music { get; init; }

    public string? DepartureSound { get; init; }

    public IReadOnlyList<MusicDownload> Playlist { get; init; } = Array.Empty<MusicDownload>();

    public IReadOnlyList<CommunityEvent> Events { get; init; } = Array.Empty<CommunityEvent>();

    public IReadOnlyList<RetiredMod> RetiredMods { get; init; } = Array.Empty<RetiredMod>();

    public IReadOnlyList<ModEntry> OptionalMods { get; init; } = Array.Empty<ModEntry>();

    public IReadOnlyList<ModDelta> Deltas { get; init; } = Array.Empty<ModDelta>();

    public IReadOnlyList<string> IgnoredDeltas { get; init; } = Array.Empty<string>();

    // The deltas offered for one mod, against the file the manifest vouches for. Empty where the
    // mod was never hosted or a sha is missing.
    public IReadOnlyList<ModDelta> DeltasFor(ModEntry mod)
    {
        // Deltas need a hosted file with a known name, hash and url to compare against; workshop
        // or incomplete entries get none.
        if (mod.Source != ModSource.Direct || mod.FileName is null || mod.Sha256 is null || mod.Url is null) return Array.Empty<ModDelta>();
        var webName = Community.ModAccess.WebName(mod);
        if (webName is null) return Array.Empty<ModDelta>();
        var patches = new List<ModDelta>();
        // A delta qualifies only if it targets this exact file and sha, is smaller than the full
        // download, comes from the same origin as the mod's url, and its patch name resolves back
        // to the mod's web name.
        patches.AddRange(Deltas.Where(delta => string.Equals(delta.FileName, mod.FileName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(delta.ToSha256, mod.Sha256, StringComparison.OrdinalIgnoreCase)
            && delta.SizeBytes < mod.SizeBytes
            && Community.TrustedApi.OriginOf(delta.Url) == Community.TrustedApi.OriginOf(mod.Url)
            && string.Equals(Community.ModAccess.PatchTarget(Community.ModAccess.PatchWebName(delta.Url)), webName, StringComparison.Ordinal)));
        return patches.AsReadOnly();
    }

    public IReadOnlyList<RetiredWorkshopMod> RetiredWorkshop { get; init; } = [];

    public bool OnlyListedMods { get; init; }

    public IReadOnlyList<WebsitePage> WebsitePages { get; init; } = Array.Empty<WebsitePage>();

    public string? DiscordText { get; init; }

    // The page that lists the community's own videos and blogs.
    public Uri? CommunityContentUrl { get; init; }

    // The page that applies, wherever Community.json says Streamers.html now lives.
    public Uri? StreamersPage
        => WebsitePages.FirstOrDefault(page => page.Url.AbsolutePath.TrimEnd('/').EndsWith("/streamers", StringComparison.OrdinalIgnoreCase))?.Url
            ?? (Website is null ? null : new Uri(Website, "streamers/"));

    // A page of the community's site, by where Community.json says it lives rather than by this
    // version's guess at the path.
    public Uri PageOnSite(string path)
    {
        // Slashes are trimmed so "/rules/" and "rules" match the same listed page.
        var wanted = path.Trim('/');
        // Matching is by path suffix, so a wanted path of "news" also matches a listed page ending
        // in "/latestnews"; the first such page wins.
        var listed = WebsitePages.FirstOrDefault(page => page.Url.AbsolutePath.Trim('/').EndsWith(wanted, StringComparison.OrdinalIgnoreCase));
        // With no listed page and no website, the path resolves against a fixed placeholder host;
        // a leading slash in path replaces any base path of the website.
        return listed?.Url ?? new Uri(Website ?? new Uri("https://community.example/"), path);
    }

    // The pack a server plays on, empty beyond the base list.
    public ModSet ModSetFor(ServerEntry server)
        => ModSets.FirstOrDefault(set => set.Id == server?.ModSet)
           ?? new ModSet(string.Empty, string.Empty, Season.None, WorkshopCollectionId, Mods);
}

public sealed record WebsitePage(string Title, Uri Url);
