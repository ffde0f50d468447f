using System.Net.Http;
using System.Net.Http.Headers;

namespace EvsaNex.Core;

/// <summary>
/// The launcher's HTTP identity: clients that name the launcher and its version in their user
/// agent (<c>EvsaNex/1.2.3</c>), and the reading of that version back from a user agent.
/// </summary>
public static class LauncherHttp
{
    /// <summary>A client with this timeout that sends the launcher's user agent.</summary>
    public static HttpClient Create(TimeSpan timeout)
    {
        var http = new HttpClient { Timeout = timeout };
        var version = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(LauncherHttp).Assembly)
            .GetName().Version?.ToString(3) ?? "0.0.0";
        http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(Branding.AppName, version));
        return http;
    }

    /// <summary>
    /// The launcher version a user agent names, under this name or a former one; null when it
    /// names none or the version is unreadable.
    /// </summary>
    public static Version? VersionOf(string? userAgent)
    {
        if (string.IsNullOrWhiteSpace(userAgent))
            return null;
        foreach (var token in userAgent.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var slash = token.IndexOf('/');
            if (slash <= 0)
                continue;
            var product = token[..slash];
            if (!string.Equals(product, Branding.AppName, StringComparison.OrdinalIgnoreCase) &&
                !Branding.FormerAppNames.Contains(product, StringComparer.OrdinalIgnoreCase))
                continue;
            return Version.TryParse(token[(slash + 1)..], out var version) ? version : null;
        }
        return null;
    }
}
