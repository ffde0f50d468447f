/*
 * Tests cover finding a Steam game through libraryfolders.vdf and appmanifest files, the VDF text
 * parser those lookups use, and checks on a Steam OpenID 2.0 sign-in callback. SteamLibraries
 * reads library paths with VdfParser, then FindApp picks the library whose apps list and manifest
 * describe the app. The OpenID tests share one sound assertion from Assertion, a fixed return
 * address and a fixed clock Now. Each failure case changes one or two fields of that assertion and
 * expects a specific SteamSignInFailure.
 */
using EvsaNex.Core.Steam;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class SteamTests
{
    private const string AppManifest = """
        "AppState"
        {
            "appid"       "270880"
            "name"        "American Truck Simulator"
            "StateFlags"  "1030"
            "installdir"  "American Truck Simulator"
            "buildid"     "15872311"
        }
        """;

    [Fact]
    public void SteamLibraries_find_the_game_in_the_library_that_libraryfolders_vdf_lists()
    {
        using var folder = new TempFolder();
        var steam = folder.Combine("Steam");
        var games = folder.Combine("Jeux");
        // The Steam folder's own entry lists only another app, while the second library lists
        // 270880.
        folder.Write("Steam/steamapps/libraryfolders.vdf", $$"""
            "libraryfolders"
            {
                "0" { "path" "{{steam}}" "apps" { "228980" "0" } }
                "1" { "path" "{{games}}" "apps" { "270880" "14" } }
            }
            """);
        // A stub manifest for the same app id sits in the Steam folder, with no installdir or
        // buildid. The lookup must pass it by and use the library whose apps block lists the app.
        folder.Write("Steam/steamapps/appmanifest_270880.acf", "\"AppState\" { \"appid\" \"270880\" }");
        folder.Write("Jeux/steamapps/appmanifest_270880.acf", AppManifest);

        var app = SteamLibraries.FindApp(steam, "270880");

        Assert.NotNull(app);
        Assert.Equal(Path.Combine(games, "steamapps", "common", "American Truck Simulator"), app.InstallPath);
        // StateFlags 1030 must read as fully installed, and buildid must come from the second
        // library's manifest.
        Assert.Equal(("15872311", true), (app.BuildId, app.IsFullyInstalled));
    }

    [Theory]
    [InlineData("steamapps", "\"libraryfolders\" { \"1\" { \"path\" \"{0}\" } }", true)]
    [InlineData("config", "\"libraryfolders\" { \"1\" \"{0}\" }", true)]
    [InlineData("steamapps", "\"libraryfolders\" { \"contentstatsid\" \"{0}\" \"1\" \"relative/Jeux\" }", false)]
    [InlineData("steamapps", "\"libraryfolders\" { \"1\" { \"path\" \"{0}\" ", false)]
    public void SteamLibraries_read_numbered_absolute_libraries_and_keep_the_Steam_folder_first(string subfolder, string vdf, bool listed)
    {
        using var folder = new TempFolder();
        var steam = folder.Combine("Steam");
        var games = folder.Combine("Jeux");
        // Library paths are written with a trailing separator while the expected list has none, so
        // the reader must trim it; the Steam folder itself is passed the same way.
        folder.Write($"Steam/{subfolder}/libraryfolders.vdf", vdf.Replace("{0}", games + Path.DirectorySeparatorChar));

        var paths = SteamLibraries.ReadLibraryPaths(steam + Path.DirectorySeparatorChar);

        Assert.Equal(listed ? [steam, games] : [steam], paths);
    }

    [Theory]
    [InlineData("\"a\" { \"b\" \"c\" }", "a/b", "c")]
    [InlineData("// note\n\"a\"\n{\n\t\"B\"\t\"c\" // fin\n}", "A/b", "c")]
    [InlineData("a { b c }", "a/b", "c")]
    [InlineData("\"a\" { \"b\" \"{x}\" \"b\" \"second\" }", "a/b", "{x}")]
    [InlineData("\"p\" \"C:\\\\Jeux\\\\ATS\"", "p", "C:\\Jeux\\ATS")]
    [InlineData("\"p\" \"C:\\Jeux\\tab\"", "p", "C:\\Jeux\tab")]
    [InlineData("\"p\" \"dit \\\"oui\\\"\"", "p", "dit \"oui\"")]
    [InlineData("\"a\" \"b\" [$WIN32] \"c\" \"d\" [$OSX]", "c", "d")]
    [InlineData("\"a\" \"\"", "a", "")]
    public void VdfParser_reads_keys_values_and_blocks(string text, string path, string expected)
    {
        // Walks the path one key at a time with Child. Because of the null-forgiving operator, a
        // missing key fails as a null reference rather than as an assertion.
        var node = path.Split('/').Aggregate(VdfParser.Parse(text), (parent, key) => parent.Child(key)!);

        Assert.Equal(expected, node.Value);
    }

    [Theory]
    [InlineData("\"a\" \"b")]
    [InlineData("\"a\" { \"b\" \"c\"")]
    [InlineData("\"a\" \"b\" }")]
    [InlineData("\"a\"")]
    [InlineData("\"a\" { \"b\" }")]
    [InlineData("{ \"a\" \"b\" }")]
    public void VdfParser_refuses_broken_text(string text)
    {
        Assert.Throws<FormatException>(() => VdfParser.Parse(text));
    }

    [Theory]
    [InlineData(32, true)]
    [InlineData(33, false)]
    public void VdfParser_bounds_how_deep_blocks_nest(int depth, bool accepted)
    {
        // For depth 2 this builds "k { k { v x}}", a single key-value pair nested two blocks deep.
        // At 32 levels it parses; at 33 it must throw.
        var text = string.Concat(Enumerable.Repeat("k { ", depth)) + "v x" + new string('}', depth);

        Assert.Equal(accepted, Record.Exception(() => VdfParser.Parse(text)) is null);
    }

    /// <summary>
    /// The state query value is part of the return address, so a callback whose return_to differs
    /// only in state is refused.
    /// </summary>
    private static readonly Uri ReturnTo = new("http://127.0.0.1:51234/steam/retour?state=abc");
    private static readonly DateTimeOffset Now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds a fresh dictionary on each call, so a test that edits one copy cannot leak into
    /// another. The claimed_id and identity agree, and the nonce time falls two minutes before Now.
    /// </summary>
    private static Dictionary<string, string> Assertion() => new()
    {
        ["openid.ns"] = "http://specs.openid.net/auth/2.0",
        ["openid.mode"] = "id_res",
        ["openid.op_endpoint"] = SteamOpenId.Endpoint,
        ["openid.claimed_id"] = "https://steamcommunity.com/openid/id/76561198000000042",
        ["openid.identity"] = "https://steamcommunity.com/openid/id/76561198000000042",
        ["openid.return_to"] = ReturnTo.AbsoluteUri,
        ["openid.response_nonce"] = "2025-03-01T11:58:00ZaBcD",
        ["openid.assoc_handle"] = "1234567890",
        ["openid.signed"] = "signed,op_endpoint,claimed_id,identity,return_to,response_nonce,assoc_handle",
        ["openid.sig"] = "c2lnbmF0dXJl",
    };

    [Fact]
    public void SteamOpenId_builds_the_sign_in_address_and_accepts_a_sound_assertion()
    {
        var login = SteamOpenId.BuildLoginUrl(ReturnTo);
        // Splitting on '=' works because values arrive escaped in the query, and
        // UnescapeDataString restores them.
        var query = login.Query.TrimStart('?').Split('&').Select(pair => pair.Split('='))
            .ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1]));

        Assert.Equal(SteamOpenId.Endpoint, login.GetLeftPart(UriPartial.Path));
        // The realm must be the scheme, host and port of the return address, with its path and
        // query dropped.
        Assert.Equal(("checkid_setup", ReturnTo.AbsoluteUri, "http://127.0.0.1:51234/"),
            (query["openid.mode"], query["openid.return_to"], query["openid.realm"]));
        Assert.Equal("http://specs.openid.net/auth/2.0/identifier_select", query["openid.claimed_id"]);
        Assert.Equal(76561198000000042UL, SteamOpenId.ValidateCallback(Assertion(), ReturnTo, Now));
        // The verification form is the assertion with its mode switched to check_authentication.
        Assert.Equal("check_authentication", SteamOpenId.BuildVerificationForm(Assertion())["openid.mode"]);
    }

    [Theory]
    [InlineData("mode", "cancel", SteamSignInFailure.Cancelled)]
    [InlineData("mode", "setup_needed", SteamSignInFailure.InvalidResponse)]
    [InlineData("op_endpoint", "https://steamcommunity.com.evil/openid/login", SteamSignInFailure.InvalidResponse)]
    [InlineData("return_to", "http://127.0.0.1:51234/steam/retour?state=xyz", SteamSignInFailure.InvalidResponse)]
    [InlineData("signed", "op_endpoint,claimed_id,identity,return_to", SteamSignInFailure.InvalidResponse)]
    [InlineData("sig", "", SteamSignInFailure.InvalidResponse)]
    [InlineData("identity", "https://steamcommunity.com/openid/id/76561198000000043", SteamSignInFailure.InvalidResponse)]
    [InlineData("claimed_id,identity", "https://steamcommunity.com/openid/id/12345", SteamSignInFailure.InvalidResponse)]
    [InlineData("response_nonce", "hier", SteamSignInFailure.InvalidResponse)]
    public void SteamOpenId_refuses_an_assertion_with_a_wrong_field(string field, string value, SteamSignInFailure failure)
    {
        var query = Assertion();
        foreach (var name in field.Split(','))
            query["openid." + name] = value;

        var refused = Assert.Throws<SteamSignInException>(() => SteamOpenId.ValidateCallback(query, ReturnTo, Now));

        Assert.Equal(failure, refused.Failure);
    }

    [Theory]
    [InlineData("2025-03-02T13:59:00Z", true)]
    [InlineData("2025-02-28T10:00:00Z", true)]
    [InlineData("2025-03-02T14:01:00Z", false)]
    [InlineData("2025-02-28T09:59:00Z0", false)]
    public void SteamOpenId_allows_a_day_of_clock_drift_either_way(string nonce, bool accepted)
    {
        var query = Assertion();
        query["openid.response_nonce"] = nonce;

        Assert.Equal(accepted, Record.Exception(() => SteamOpenId.ValidateCallback(query, ReturnTo, Now)) is null);
    }
}
