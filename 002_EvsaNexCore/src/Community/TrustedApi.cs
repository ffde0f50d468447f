using System.Reflection;

namespace EvsaNex.Core.Community;

/// <summary>
/// Which api origins this build trusts with its install token, declared by the build in the
/// <c>ApiOrigins</c> assembly metadata and read back at run time.
/// </summary>
public static class TrustedApi
{
    /// <summary>
    /// The build's trusted api origins, already parsed: absolute urls of the shape
    /// <see cref="OriginOf"/> returns. Entries that are not absolute urls are skipped. An empty
    /// baked value yields an empty collection.
    /// </summary>
    public static IReadOnlyList<string> BuildOrigins { get; } = typeof(TrustedApi).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>()
        .Where(attribute => attribute.Key == "ApiOrigins")
        .SelectMany(attribute => (attribute.Value ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        .Select(text => Uri.TryCreate(text, UriKind.Absolute, out var url) ? OriginOf(url) : null)
        .OfType<string>()
        .ToList();

    /// <summary>
    /// Whether <paramref name="apiUrl"/> is one of the origins this build may deliver its install
    /// token to: an https url whose origin appears verbatim in the list. Empty origins are the
    /// unbaked state and <b>permit</b>. A null url never does.
    /// </summary>
    public static bool MayReceiveInstallToken(Uri apiUrl, IReadOnlyList<string>? origins = null)
    {
        // Null picks the baked list. An explicitly passed empty list is still the permissive
        // unbaked state.
        origins ??= BuildOrigins;
        if (apiUrl is null)
            return false;
        // With no origins baked in, any url is permitted, http included. Otherwise the scheme must
        // be https and the origin must match a listed one exactly.
        return origins.Count == 0
            || (apiUrl.Scheme == Uri.UriSchemeHttps
                && origins.Contains(OriginOf(apiUrl), StringComparer.Ordinal));
    }

    /// <summary>
    /// Scheme, host and non-default port, lower-cased. The host is the IDNA ASCII form.
    /// </summary>
    public static string OriginOf(Uri url)
    {
        if (!url.IsDefaultPort)
            return $"{url.Scheme}://{url.IdnHost}:{url.Port}".ToLowerInvariant();
        // IdnHost gives the ASCII host, so a Unicode spelling and its punycode form compare equal.
        // Lower-casing makes the ordinal match in MayReceiveInstallToken case-blind.
        return (url.Scheme + "://" + url.IdnHost).ToLowerInvariant();
    }
}
