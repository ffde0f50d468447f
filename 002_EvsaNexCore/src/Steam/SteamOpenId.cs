/*
 * Builds the Steam OpenID 2.0 login address and checks the callback Steam sends back.
 * BuildLoginUrl lets Steam choose the identity. ValidateCallback checks mode, namespace, endpoint,
 * return_to, the signed-field list, the claimed id and the nonce age, then returns the 64-bit id
 * or throws SteamSignInException. The signature itself is not checked here; BuildVerificationForm
 * and IsConfirmedBySteam form the check_authentication round trip that confirms it with Steam.
 */
namespace EvsaNex.Core.Steam;

using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Carries a SteamSignInFailure so callers can tell a cancelled sign-in from a refused response.
/// </summary>
public sealed class SteamSignInException : Exception
{
    public SteamSignInException(SteamSignInFailure failure, string message)
        : base(message)
    {
        Failure = failure;
    }

    public SteamSignInFailure Failure { get; }
}

public static partial class SteamOpenId
{
    public const string Endpoint = "https://steamcommunity.com/openid/login";
    public const string StateParameter = "state";
    private const string Namespace = "http://specs.openid.net/auth/2.0";
    private const string IdentifierSelect = Namespace + "/identifier_select";
    /// <summary>
    /// A nonce timestamp further than this from now, in either direction, is refused.
    /// </summary>
    private static readonly TimeSpan MaxAssertionAge = TimeSpan.FromHours(26);
    private static readonly string[] RequiredSignedFields =
        ["op_endpoint", "claimed_id", "identity", "return_to", "response_nonce"];

    /// <summary>
    /// \A and \z anchor the whole string, so no prefix or trailing text passes; the group captures
    /// the 17-digit id.
    /// </summary>
    [GeneratedRegex(@"\Ahttps://steamcommunity\.com/openid/id/(7656119\d{10})\z")]
    private static partial Regex ClaimedIdPattern();

    public static Uri BuildLoginUrl(Uri returnTo)
        => BuildLoginUrl(returnTo, returnTo.GetLeftPart(UriPartial.Authority) + "/");

    public static Uri BuildLoginUrl(Uri returnTo, string realm)
    {
        var fields = new Dictionary<string, string>
        {
            ["openid.ns"] = Namespace,
            ["openid.mode"] = "checkid_setup",
            ["openid.return_to"] = returnTo.AbsoluteUri,
            ["openid.realm"] = realm,
            ["openid.identity"] = IdentifierSelect,
            ["openid.claimed_id"] = IdentifierSelect,
        };
        var query = string.Join(
            "&",
            fields.Select(pair => $"{pair.Key}={Uri.EscapeDataString(pair.Value)}"));
        return new Uri(Endpoint + "?" + query);
    }

    public static bool TryParseClaimedId(string? claimedId, out ulong steamId64)
    {
        steamId64 = 0;
        var match = ClaimedIdPattern().Match(claimedId ?? string.Empty);
        // NumberStyles.None refuses signs and whitespace; a 17-digit id always fits in a ulong.
        return match.Success
            && ulong.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out steamId64);
    }

    public static ulong ValidateCallback(
        IReadOnlyDictionary<string, string> query,
        Uri expectedReturnTo,
        DateTimeOffset now)
    {
        // Absent fields read as empty, so the checks below refuse them instead of throwing.
        string Field(string name) => query.TryGetValue("openid." + name, out var value) ? value : string.Empty;

        if (Field("mode") == "cancel")
            throw new SteamSignInException(SteamSignInFailure.Cancelled, "The player cancelled the Steam sign-in.");
        if (Field("mode") != "id_res" || Field("ns") != Namespace)
            throw Invalid("not a positive OpenID 2.0 assertion");
        if (Field("op_endpoint") != Endpoint)
            throw Invalid("the assertion does not come from Steam's endpoint");
        // Exact string comparison with the absolute URI, so any extra query text or changed port
        // is refused.
        if (Field("return_to") != expectedReturnTo.AbsoluteUri)
            throw Invalid("return_to is not the address this sign-in was started with");

        var signedFields = Field("signed").Split(',');
        // Every required field must appear in the signed list; extra signed fields are allowed.
        if (RequiredSignedFields.Except(signedFields).Any() || Field("sig").Length == 0)
            throw Invalid("required fields are not covered by the signature");
        if (Field("claimed_id") != Field("identity") || !TryParseClaimedId(Field("claimed_id"), out var steamId64))
            throw Invalid("the claimed id is not a Steam account");

        var nonce = Field("response_nonce");
        // The first 20 characters must be a UTC timestamp; e.g. an assertion 27 hours old, or 27
        // hours ahead, is refused as stale.
        if (nonce.Length < 20
            || !DateTimeOffset.TryParseExact(
                nonce[..20],
                "yyyy-MM-dd'T'HH:mm:ss'Z'",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal,
                out var assertedAt)
            || (now - assertedAt).Duration() > MaxAssertionAge)
            throw Invalid("the assertion is stale or has no valid nonce");

        return steamId64;
    }

    public static Dictionary<string, string> BuildVerificationForm(
        IReadOnlyDictionary<string, string> query)
    {
        var form = query
            .Where(pair => pair.Key.StartsWith("openid.", StringComparison.Ordinal))
            .ToDictionary(pair => pair.Key, pair => pair.Value);
        // Copies every openid.* field unchanged and only replaces the mode, so Steam can recheck
        // the same signed values.
        form["openid.mode"] = "check_authentication";
        return form;
    }

    public static bool IsConfirmedBySteam(string responseBody)
        => responseBody.Split('\n').Any(line => line.Trim() == "is_valid:true");

    private static SteamSignInException Invalid(string reason)
        => new(SteamSignInFailure.InvalidResponse, $"Steam sign-in response refused: {reason}.");
}
