/*
 * Tests cover loading a community manifest from disk or over HTTP, with and without pinned signing
 * keys, and storing settings as JSON under an app root. Each test makes its own temp folder or
 * loopback server, so no two tests share files or ports. The manifest text is one constant reused
 * by the loading tests. The settings tests pin down what Load and Save must do with a missing,
 * damaged, newer-format or partly unknown settings file, and read the outcome back through
 * LastRead.
 */
using System.Text;
using System.Text.Json;
using EvsaNex.Core.IO;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Signing;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class StartTests
{
    /// <summary>
    /// A minimal manifest with an empty mod list. Its first 40 characters cut the JSON mid-object,
    /// and the damaged-file case relies on that.
    /// </summary>
    private const string Manifest = """
        {
          "schemaVersion": 1,
          "communityName": "Convoi du Nord",
          "game": { "requiredVersion": "1.53", "maxConvoySize": 128 },
          "mods": []
        }
        """;

    [Fact]
    public async Task ManifestLoader_reads_a_local_manifest_and_refuses_a_damaged_one()
    {
        using var folder = new TempFolder();
        using var http = new HttpClient();
        var loader = new ManifestLoader(http);

        // A plain file path rather than a URL is passed, and the result must be flagged as a local
        // file.
        var loaded = await loader.LoadWithCacheAsync(folder.Write("manifest.json", Manifest), CancellationToken.None);

        Assert.Equal("Convoi du Nord", loaded.Manifest.CommunityName);
        Assert.Equal(128, loaded.Manifest.Game.MaxConvoySize);
        Assert.True(loaded.IsLocalFile);
        // LoadAsync, not the cached variant, gets the truncated copy. It must throw
        // ManifestException rather than return a partial manifest.
        await Assert.ThrowsAsync<ManifestException>(() =>
            loader.LoadAsync(folder.Write("broken.json", Manifest[..40]), CancellationToken.None));
    }

    [Theory]
    [InlineData("pinned", true)]
    [InlineData("other", false)]
    [InlineData("missing", false)]
    public async Task ManifestLoader_with_pinned_keys_refuses_a_served_manifest_unsigned_or_signed_by_another_key(string signer, bool loads)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        // Two key pairs: only pinnedKey is trusted, so otherSeed makes a well-formed signature
        // from a key the loader must not accept.
        var (pinnedSeed, pinnedKey) = Ed25519.GenerateKeyPair();
        var (otherSeed, _) = Ed25519.GenerateKeyPair();
        var bytes = Encoding.UTF8.GetBytes(Manifest);
        var url = server.Serve("manifest.json", bytes).ToString();
        // The signature is served beside the manifest, under its name plus PurposeSuffix. In the
        // "missing" case nothing is served there, so the loopback server answers 404 for it.
        if (signer != "missing")
            server.Serve("manifest.json" + TrustedSignatures.PurposeSuffix, TrustedSignatures.CreateSignatureText(
                bytes, signer == "pinned" ? pinnedSeed : otherSeed, SigningPurpose.Manifest));
        // Keys pinned as a build that carries its own gives them: loopback is checked too.
        var loader = new ManifestLoader(http, new TrustedSignatures([Convert.ToBase64String(pinnedKey)], SigningPurpose.Manifest, isFromBuild: true));

        if (loads)
        {
            var loaded = await loader.LoadWithCacheAsync(url, CancellationToken.None);
            Assert.Equal(("Convoi du Nord", true), (loaded.Manifest.CommunityName, loaded.IsSigned));
        }
        else
        {
            // A wrong key and a missing signature must both end in the same refusal, whose message
            // says the manifest is not signed by the community.
            var refused = await Assert.ThrowsAsync<ManifestException>(() => loader.LoadWithCacheAsync(url, CancellationToken.None));
            Assert.Contains("n'est pas signé par ta communauté", refused.Message);
        }
    }

    [Fact]
    public void SettingsStore_round_trips_the_settings_under_the_app_root()
    {
        using var folder = new TempFolder();
        var paths = new AppPaths(folder.Combine("EvsaNex"));
        var store = new SettingsStore(paths);

        // WithPreferences stores preferences keyed by the numeric account id. The with-expression
        // then changes three top-level settings on the same record.
        var settings = store.Load().WithPreferences(76561198000000001, new AccountPreferences { ShareJournal = true })
            with { RefreshSeconds = 120, Language = "en-CA", DeclinedMods = ["https://mods.example/a.scs"] };
        Assert.True(store.Save(settings));

        // A fresh store over the same paths reads from disk, so the asserts check what Save wrote
        // rather than an in-memory copy.
        var loaded = new SettingsStore(paths).Load();
        Assert.True(File.Exists(paths.SettingsFile));
        Assert.Equal(120, loaded.RefreshSeconds);
        Assert.Equal("en-CA", loaded.Language);
        Assert.Equal(settings.DeclinedMods, loaded.DeclinedMods);
        Assert.True(loaded.PreferencesOf(76561198000000001).ShareJournal);
        // An account never given preferences gets defaults, in which ShareJournal is false.
        Assert.False(loaded.PreferencesOf(76561198000000002).ShareJournal);
    }

    [Theory]
    [InlineData("""{ "FormatVersion": 2, "Language": "de-DE" }""", FileReadOutcome.Newer, "de-DE", false)]
    [InlineData("""{ "Language": """, FileReadOutcome.SetAside, "fr-CA", true)]
    [InlineData("", FileReadOutcome.Missing, "fr-CA", true)]
    public void SettingsStore_keeps_a_newer_file_and_sets_a_damaged_one_aside(
        string content, FileReadOutcome outcome, string language, bool saves)
    {
        using var folder = new TempFolder();
        var paths = new AppPaths(folder.Path);
        // An empty string stands for no file, so nothing is written in the Missing case.
        if (content.Length > 0)
            folder.Write("settings.json", content);
        var store = new SettingsStore(paths);

        var loaded = store.Load();

        Assert.Equal(outcome, store.LastRead.Outcome);
        Assert.Equal(language, loaded.Language);
        Assert.Equal(saves, store.Save(loaded with { SkipIntro = true }));
        // When Save refuses, the newer file must still hold its exact original text.
        if (!saves)
            Assert.Equal(content, File.ReadAllText(paths.SettingsFile));
    }

    [Fact]
    public void SettingsStore_drops_retired_fields_and_carries_newer_ones()
    {
        using var folder = new TempFolder();
        var paths = new AppPaths(folder.Path);
        // GameRadioAdded is a field the store retires and FutureChoice one it does not know.
        // Saving must drop the first and write the second back unchanged.
        folder.Write("settings.json", """{ "GameRadioAdded": true, "FutureChoice": 7, "Language": "fr-FR" }""");
        var store = new SettingsStore(paths);

        var loaded = store.Load();
        Assert.True(store.Save(loaded));

        using var saved = JsonDocument.Parse(File.ReadAllText(paths.SettingsFile));
        Assert.False(saved.RootElement.TryGetProperty("GameRadioAdded", out _));
        Assert.Equal(7, saved.RootElement.GetProperty("FutureChoice").GetInt32());
        Assert.Equal("fr-FR", saved.RootElement.GetProperty("Language").GetString());
    }
}
