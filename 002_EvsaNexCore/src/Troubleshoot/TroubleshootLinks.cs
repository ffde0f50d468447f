namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// The places a troubleshooting rule may point the people to : an https address on the default port
/// whose host is our own site or one of the official sources.
/// </summary>
/// <remarks>
/// Hosts are compared without regard to case (DNS names are not case-sensitive), after the address
/// passed <c>EventLimits.IsHttpsAddress</c>. <see cref="OwnHosts"/> is our site,
/// <see cref="OfficialHosts"/> the official sources.
/// </remarks>
public static class TroubleshootLinks
{
    /// <summary>
    /// Where our own texts live.
    /// </summary>
    public static IEnumerable<string> OwnHosts { get; } = new string[] { "rigs-club.example", "www.rigs-club.example" };

    /// <summary>What the rules may point to besides our site.</summary>
    public static readonly IReadOnlyList<string> OfficialHosts = new string[]
    {
        "store.steampowered.com", "help.steampowered.com", "steamcommunity.com",
        "www.scssoft.com", "blog.scssoft.com", "forum.scssoft.com",
        "truckyapp.com", "www.truckyapp.com",
        "learn.microsoft.com", "support.microsoft.com",
        "www.reshade.me",
        "www.nvidia.com", "www.amd.com", "www.intel.com",
    };

    /// <summary>True when the text is an address of our own or of a kept official source.</summary>
    public static bool IsAllowed(string text)
        => Community.EventLimits.IsHttpsAddress(text)
            && Uri.TryCreate(text, UriKind.Absolute, out var address)
            && address.IsDefaultPort
            && (OwnHosts.Contains(address.Host, StringComparer.OrdinalIgnoreCase)
                || OfficialHosts.Contains(address.Host, StringComparer.OrdinalIgnoreCase));
}
