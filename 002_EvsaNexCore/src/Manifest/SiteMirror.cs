using System.Reflection;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// Address of a copy kept by the community, for when the site announced by the manifest is
/// unreachable. Any address that is not https is treated like no mirror.
/// </summary>
public static class SiteMirror
{
    /// Address built into the product (<c>MirrorUrl</c> assembly metadata), if it is an https
    /// address; otherwise none.
    public static Uri? BuildMirror
    {
        get
        {
            var value = typeof(SiteMirror).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(attribute => attribute.Key == "MirrorUrl")?.Value;
            // A missing, empty or non-https value gives no mirror.
            return value is { Length: > 0 } && Uri.TryCreate(value, UriKind.Absolute, out var url)
                   && url.Scheme == Uri.UriSchemeHttps
                ? url
                : null;
        }
    }

    /// <summary>
    /// Addresses to try, in order, for an address announced by the manifest: the announced
    /// address first, then its last path segment (with its query) under the mirror. Without a
    /// trusted mirror, when the address ends with a slash, or when it already points into the
    /// mirror, only the announced address is returned.
    /// </summary>
    public static IReadOnlyList<Uri> Candidates(Uri primary, Uri? mirror)
    {
        // A non-https mirror is ignored, so requests never fall back to plain http.
        if (mirror == null || mirror.Scheme != Uri.UriSchemeHttps || primary.Segments.Length == 0)
        {
            return [primary];
        }

        // A trailing slash is added so the relative address lands inside the mirror folder rather
        // than replacing its last segment.
        var root = mirror.AbsoluteUri.EndsWith('/') ? mirror : new Uri(mirror.AbsoluteUri + "/");
        var leaf = primary.Segments[^1];
        // An address ending with a slash, or already inside the mirror: without relay.
        if (leaf.EndsWith('/') || primary.AbsoluteUri.StartsWith(root.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
        {
            return [primary];
        }

        return [primary, new Uri(root, leaf + primary.Query)];
    }

    /// <summary>
    /// Addresses of a file stored beside the manifest: its path relative to the manifest, then
    /// the same relative path under the mirror, unless the manifest already comes from the
    /// mirror. Without a trusted mirror, only the first.
    /// </summary>
    public static IReadOnlyList<Uri> Beside(Uri manifest, string relativePath, Uri? mirror)
    {
        // A relative path from the manifest resolves against the manifest's own folder.
        var raw = new Uri(manifest, relativePath);
        if (mirror == null || mirror.Scheme != Uri.UriSchemeHttps)
        {
            return [raw];
        }

        var root = mirror.AbsoluteUri.EndsWith('/') ? mirror : new Uri(mirror.AbsoluteUri + "/");
        // A manifest from the mirror gets no second try, since the second address would be the
        // same place again.
        return manifest.AbsoluteUri.StartsWith(root.AbsoluteUri, StringComparison.OrdinalIgnoreCase)
            ? [raw] : [raw, new Uri(root, relativePath)];
    }
}
