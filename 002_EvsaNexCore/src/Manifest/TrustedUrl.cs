namespace EvsaNex.Core.Manifest;

/// <summary>
/// Absolute addresses taken from a text, offered to the user only if they are trusted.
/// </summary>
public static class TrustedUrl
{
    public static bool TryParse(string text, out Uri? url)
    {
        // Surrounding whitespace is trimmed, so addresses copied with spaces or line breaks still
        // parse.
        if (Uri.TryCreate(text.Trim(), UriKind.Absolute, out var candidate) && IsTrusted(candidate))
        {
            url = candidate;
            return true;
        }

        url = null;
        return false;
    }

    /// Https address, or loopback http.
    public static bool IsTrusted(Uri url)
    {
        // Plain http is allowed only for a loopback host, such as localhost or 127.0.0.1.
        return url.Scheme == Uri.UriSchemeHttps || (url.Scheme == Uri.UriSchemeHttp && url.IsLoopback);
    }
}
