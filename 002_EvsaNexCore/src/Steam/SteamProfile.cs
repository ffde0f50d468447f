namespace EvsaNex.Core.Steam;

using System.Xml;

public static class SteamProfile
{
    public static Uri ProfileXmlUrl(ulong steamId64)
        => new($"https://steamcommunity.com/profiles/{steamId64}/?xml=1");

    /// <summary>
    /// The persona name from the public profile. Null when the document isn't one - a
    /// profile that doesn't exist answers with an HTML error page, not XML.
    /// </summary>
    public static string? ParsePersona(string xml) => ReadElement(xml, "steamID")?.Trim() switch
    {
        { Length: > 0 } name => name,
        _ => null,
    };

    /// <summary>
    /// The medium avatar, as Steam publishes it: a plain https:// link on Steam's own CDN.
    /// </summary>
    public static Uri? ParseAvatarUrl(string xml)
        => IsSteamImage(ReadElement(xml, "avatarMedium")?.Trim(), out var url) ? url : null;

    /// <summary>
    /// Returns the text of the first element with this name, or null when it is absent or the text
    /// isn't well-formed XML.
    /// </summary>
    private static string? ReadElement(string xml, string element)
    {
        try
        {
            using var reader = XmlReader.Create(
                new StringReader(xml),
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            while (reader.Read())
                if (reader is { NodeType: XmlNodeType.Element, Name: var name } && name == element)
                    return reader.ReadElementContentAsString();
        }
        catch (XmlException)
        {
        }

        return null;
    }

    /// <summary>
    /// Accepts only absolute https links under Steam's image hosts; url is null whenever this
    /// returns false.
    /// </summary>
    public static bool IsSteamImage(string? text, out Uri? url)
    {
        url = null;
        if (!Uri.TryCreate(text, UriKind.Absolute, out var parsed) || parsed.Scheme != Uri.UriSchemeHttps)
            return false;
        var host = parsed.Host;
        // The leading dot means the bare domains themselves are rejected; only subdomains pass.
        if (!host.EndsWith(".steamstatic.com", StringComparison.OrdinalIgnoreCase)
            && !host.EndsWith(".steamusercontent.com", StringComparison.OrdinalIgnoreCase))
            return false;
        url = parsed;
        return true;
    }
}
