/*
 * Tests the mod pipeline end to end: downloads checked against an announced size and SHA-256 hash,
 * installation into a mod folder, on-disk file checks, reading the active mod list from the game
 * log and judging it against a community manifest, optional mods, and Workshop lookups. Each test
 * builds its own temporary folder, loopback HTTP server or in-process message handler, so the only
 * state tests share is the static Payload. The helpers Mod, Manifest, Cabin and Access build
 * baseline records that tests adjust with `with` expressions. Recorder captures progress reports,
 * and SlowFirstReport stalls the first one.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Tests.Support;
using EvsaNex.Core.Workshop;

namespace EvsaNex.Core.Tests;

public sealed class ModsTests
{
    /// <summary>
    /// Random bytes drawn once per run; every expected hash and size below is derived from them,
    /// and the reversed array gives a file of the same length whose hash differs, which is how the
    /// tests reach WrongHash rather than WrongSize.
    /// </summary>
    private static readonly byte[] Payload = RandomNumberGenerator.GetBytes(300_000);

    /// <summary>
    /// Lowercase hex of the SHA-256. Several tests pass the uppercase form and still succeed, so
    /// hash comparisons in the code under test ignore case.
    /// </summary>
    private static string Hex(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    /// <summary>
    /// Without overrides the entry announces exactly Payload's hash and length, so a served Payload
    /// passes verification and any other content fails it.
    /// </summary>
    private static ModEntry Mod(Uri? url, string fileName = "evsa_map.scs", string? sha = null, long? size = null) =>
        new("Evsa Map", "1.2", ModSource.Direct, true, 1, null, fileName, url, sha ?? Hex(Payload), size ?? Payload.Length);

    [Fact]
    public async Task ModInstaller_downloads_verifies_and_installs_a_mod_and_refuses_a_wrong_hash()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        // The probe watches a "game" folder that is never created; the install succeeding shows it
        // reports the game as not running.
        var installer = new ModInstaller(new VerifiedDownloader(http), new ModFileChecker(), new FolderProcessProbe(folder.Combine("game")));
        var mods = folder.Combine("mods");
        var steps = new Recorder<ModInstallProgress>();

        await installer.InstallAsync(Mod(server.Serve("mods/evsa_map.scs", Payload), sha: Hex(Payload).ToUpperInvariant()), mods, steps, CancellationToken.None);

        Assert.Equal(Payload, File.ReadAllBytes(Path.Combine(mods, "evsa_map.scs")));
        // The final report must be Done with both counts at the full 300,000 bytes.
        Assert.Equal(new ModInstallProgress(ModInstallStep.Done, Payload.Length, Payload.Length), steps.Items[^1]);
        var wrong = Mod(server.Serve("mods/evsa_sons.scs", Payload), "evsa_sons.scs", sha: Hex([1, 2, 3]));
        var refused = await Assert.ThrowsAsync<ModVerificationException>(() => installer.InstallAsync(wrong, mods, null, CancellationToken.None));
        Assert.Equal(ModVerificationFailure.WrongHash, refused.Failure);
        // The refused download leaves nothing behind, not even a partial file; only the first mod
        // remains.
        Assert.Equal(["evsa_map.scs"], Directory.GetFiles(mods).Select(Path.GetFileName));
    }

    [Theory]
    [InlineData("evsa_map.scs", ModSource.Direct, true, typeof(GameRunningException))]
    [InlineData("evsa_map.scs", ModSource.Workshop, false, typeof(ArgumentException))]
    [InlineData("../evsa_map.scs", ModSource.Direct, false, typeof(ArgumentException))]
    public async Task ModInstaller_refuses_before_touching_the_folder(string fileName, ModSource source, bool gameRunning, Type expected)
    {
        using var folder = new TempFolder();
        using var http = new HttpClient();
        var installer = new ModInstaller(new VerifiedDownloader(http), new ModFileChecker(), new Probe(gameRunning));
        var mods = folder.Combine("mods");

        var error = await Record.ExceptionAsync(() =>
            installer.InstallAsync(Mod(new Uri("http://127.0.0.1:9/mods/x.scs"), fileName) with { Source = source }, mods, null, CancellationToken.None));

        Assert.IsType(expected, error);
        // The missing folder shows that all three refusals happen before the installer creates or
        // writes to the mods folder.
        Assert.False(Directory.Exists(mods));
    }

    [Theory]
    [InlineData(200, 1, false, "WrongSize")]
    [InlineData(200, 0, true, "WrongHash")]
    [InlineData(404, 0, false, "HttpRequestException")]
    public async Task VerifiedDownloader_refuses_a_file_that_is_not_the_announced_one(int status, int extraBytes, bool wrongHash, string expected)
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        // With extraBytes 1 the server sends 300,001 bytes against an announced 300,000.
        var url = server.Serve("mods/a.scs", [.. Payload, .. new byte[extraBytes]], status);
        var target = folder.Combine("a.scs");

        var error = await Record.ExceptionAsync(() => new VerifiedDownloader(http).DownloadAsync(
            url, target, Payload.Length, wrongHash ? Hex([0]) : Hex(Payload), null, CancellationToken.None));

        // Puts the two kinds of error into one string: a verification failure by its enum name,
        // anything else by its exception type name.
        Assert.Equal(expected, error is ModVerificationException refused ? refused.Failure.ToString() : error?.GetType().Name);
        // Every failure path removes its temporary files, so the folder is empty afterwards.
        Assert.Empty(Directory.GetFiles(folder.Path));
    }

    [Fact]
    public async Task VerifiedDownloader_passes_a_refused_file_to_the_next_address()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var target = folder.Combine("a.scs");

        // The first address serves reversed bytes, which have the right size but the wrong hash.
        // The download only succeeds because that refusal moves on to the second address.
        await new VerifiedDownloader(http).DownloadFirstAsync(
            [server.Serve("bad/a.scs", Payload.Reverse().ToArray()), server.Serve("good/a.scs", Payload)],
            target, Payload.Length, Hex(Payload), null, CancellationToken.None);

        Assert.Equal(Payload, File.ReadAllBytes(target));
        // The request order shows the addresses are tried in the order given.
        Assert.Equal(["/bad/a.scs", "/good/a.scs"], server.Requests);
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(2, true)]
    public async Task VerifiedDownloader_refuses_no_address_and_a_grant_sent_to_several(int addressCount, bool withGrant)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var addresses = Enumerable.Range(0, addressCount).Select(i => server.Serve($"m{i}/a.scs", Payload)).ToList();

        // Both cases are rejected as arguments before any address is contacted: an empty list, and
        // a bearer grant paired with two addresses.
        await Assert.ThrowsAsync<ArgumentException>(() => new VerifiedDownloader(http).DownloadFirstAsync(
            addresses, Path.Combine(Path.GetTempPath(), "never.scs"), Payload.Length, Hex(Payload), null, CancellationToken.None,
            withGrant ? new AuthenticationHeaderValue("Bearer", "t") : null));
        Assert.Empty(server.Requests);
    }

    [Theory]
    [InlineData("{\"error\":\"not_member\"}", "not_member")]
    [InlineData("<html>Interdit</html>", "access_denied")]
    [InlineData("{\"error\":\"Bad Code!\"}", "access_denied")]
    public async Task VerifiedDownloader_names_a_refused_grant_by_the_code_the_server_stamped(string body, string code)
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();

        // A 403 on a request that carries a grant becomes ModAccessDeniedException rather than a
        // plain HTTP error.
        var refused = await Assert.ThrowsAsync<ModAccessDeniedException>(() => new VerifiedDownloader(http).DownloadAsync(
            server.Serve("mods/a.scs", body, 403), folder.Combine("a.scs"), Payload.Length, Hex(Payload), null,
            CancellationToken.None, new AuthenticationHeaderValue("Bearer", "t")));

        // A well-formed "error" field such as not_member is kept as the code. An HTML body, or a
        // value like "Bad Code!", falls back to access_denied.
        Assert.Equal(code, refused.Code);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task VerifiedDownloader_starts_over_when_a_resume_is_answered_with_the_whole_file(bool recheckOutlastsIdle)
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var target = folder.Combine("a.scs");
        // The kept part holds 1000 bytes that do not match the start of Payload, and its marker
        // names the right hash and size. The downloader therefore trusts it and asks to resume,
        // and the server answers with the whole file.
        folder.Write("a.scs.part", Payload[..1000].Reverse().ToArray());
        folder.Write("a.scs.part.resume", JsonSerializer.SerializeToUtf8Bytes(new VerifiedDownloader.ResumeMarker(Hex(Payload), Payload.Length)));

        // The kept part's recheck is held past the idle timeout at its progress report, as a slow disk would hold it.
        await new VerifiedDownloader(http, TimeSpan.FromSeconds(1)).DownloadAsync(server.Serve("mods/a.scs", Payload), target,
            Payload.Length, Hex(Payload), recheckOutlastsIdle ? new SlowFirstReport() : null, CancellationToken.None, resumable: true);

        Assert.Equal(Payload, File.ReadAllBytes(target));
        // The .part and .part.resume files are gone, so restarting from the full answer leaves
        // only the finished file.
        Assert.Equal(["a.scs"], Directory.GetFiles(folder.Path).Select(Path.GetFileName));
    }

    [Theory]
    [InlineData(true, 0, 100, 100)]
    [InlineData(false, 0, 100, 0)]
    [InlineData(true, 1, 100, 0)]
    [InlineData(true, 0, 301, 0)]
    public void VerifiedDownloader_keeps_only_a_part_its_marker_names(bool sameHash, int sizeOffset, int partLength, long kept)
    {
        using var folder = new TempFolder();
        var part = folder.Write("a.scs.part", new byte[partLength]);
        var marker = folder.Write("a.scs.part.resume", JsonSerializer.SerializeToUtf8Bytes(
            new VerifiedDownloader.ResumeMarker(sameHash ? "ABCD" : "ef01", 300 + sizeOffset)));

        // Worked cases: marker hash "ABCD" against "abcd" with size 300 and a 100-byte part keeps
        // 100. A different hash, a marker size of 301, or a 301-byte part longer than the 300
        // expected each give 0.
        Assert.Equal(kept, VerifiedDownloader.KeptLength(part, marker, "abcd", 300));
        // Whenever nothing is kept, both the part and its marker are deleted; when something is
        // kept, both stay.
        Assert.Equal(kept > 0, File.Exists(part) && File.Exists(marker));
    }

    [Fact]
    public async Task Sha256File_hashes_in_chunks_and_reports_the_running_total()
    {
        using var folder = new TempFolder();
        // 2 MiB plus 512 bytes, so the file spans two full 1 MiB chunks and a short third one.
        var bytes = RandomNumberGenerator.GetBytes(2 * 1024 * 1024 + 512);
        var read = new Recorder<long>();

        var hash = await Sha256File.ComputeAsync(folder.Write("f.scs", bytes), read, CancellationToken.None);

        Assert.Equal(Hex(bytes), hash);
        // Reports carry the running total, 1,048,576 then 2,097,152 then 2,097,664, not the size
        // of each chunk.
        Assert.Equal([1024L * 1024, 2L * 1024 * 1024, bytes.Length], read.Items);
    }

    [Theory]
    [InlineData(null, ModFileState.Missing)]
    [InlineData(1, ModFileState.WrongSize)]
    [InlineData(2, ModFileState.WrongHash)]
    [InlineData(0, ModFileState.Ok)]
    public async Task ModFileChecker_reads_size_before_hash(int? variant, ModFileState expected)
    {
        using var folder = new TempFolder();
        if (variant is { } v)
            folder.Write("evsa_map.scs", v switch { 0 => Payload, 1 => Payload[1..], _ => Payload.Reverse().ToArray() });

        var state = await new ModFileChecker().CheckAsync(Mod(null, sha: Hex(Payload).ToUpperInvariant()), folder.Path, CancellationToken.None);

        Assert.Equal(expected, state);
    }

    /// <summary>
    /// A log in the game's format: a profile line, a [mods] count line, then one line per active
    /// mod. Local mods are named by file, Workshop mods by ID. The count of 2 must match the lines
    /// that follow for a reading to be complete.
    /// </summary>
    private const string Log = """
        00:00:00.000 : New profile selected: 'Jean'
        00:00:03.100 : [mods] Active 2 mods (local: 1, workshop: 1)
        00:00:03.101 : [mods] Active local mod evsa_map (name: Evsa Map, version: 1.0, author: Evsa)
        00:00:03.102 : [mods] Active workshop mod ID 2400000001 (name: Trafic, version: 2.1, author: X)
        00:00:04.000 : [sys] ready
        """;

    /// <summary>
    /// Four manifest mods: Evsa Map (version 1.2), Evsa Sons with no URL or hash, Trafic matched by
    /// Workshop ID, and Evsa Fix flagged with a Crash order risk. The retired pattern old_map*
    /// matches names such as old_map_v3.
    /// </summary>
    private static CommunityManifest Manifest(bool onlyListed = false) =>
        new(1, "Convoi du Nord", null, new GameRequirements("1.53", 128), [], [],
        [
            Mod(null),
            new("Evsa Sons", "1.0", ModSource.Direct, true, 2, null, "evsa_sons.scs", null, null, 0),
            new("Trafic", "2.1", ModSource.Workshop, true, 3, "2400000001", null, null, null, 0),
            new("Evsa Fix", "1", ModSource.Direct, false, 0, null, "evsa_fix.scs", null, null, 0) { OrderRisk = ModOrderRisk.Crash },
        ])
        {
            OnlyListedMods = onlyListed,
            RetiredMods = [new RetiredMod("old_map*", "Ancienne carte", "", false)],
        };

    [Fact]
    public void ModOrderWatch_reads_the_game_log_and_ModOrderRules_reports_its_faults()
    {
        using var folder = new TempFolder();
        folder.Write("game.log.txt", Log);

        // Refresh is given a check that reports the game as closed, so it reads the log. Last is
        // the complete reading it produced.
        var reading = ModOrderWatch.Refresh(new ModOrderSettings(), folder.Path, () => false).Last!;
        var findings = ModOrderRules.Evaluate(Manifest(), reading.Mods);

        Assert.Equal("Jean", reading.Profile);
        // Evsa Sons is absent from the log, so it is Missing with Danger. Evsa Map loaded at 1.0
        // against 1.2 is Outdated. Trafic matches by ID, and Evsa Fix, absent too, yields nothing.
        Assert.Equal(
            [new ModOrderFinding(ModOrderRule.Missing, ModOrderSeverity.Danger, "Evsa Sons"),
             new ModOrderFinding(ModOrderRule.Outdated, ModOrderSeverity.Warning, "Evsa Map", Loaded: "1.0", Expected: "1.2")],
            findings);
    }

    [Fact]
    public void ModOrderWatch_reads_a_log_once_never_while_the_game_runs_and_keeps_a_complete_reading()
    {
        using var folder = new TempFolder();
        folder.Write("game.log.txt", Log);
        var empty = new ModOrderSettings();

        // While the game runs nothing is read and the same settings instance comes back.
        Assert.Same(empty, ModOrderWatch.Refresh(empty, folder.Path, () => true));
        var read = ModOrderWatch.Refresh(empty, folder.Path, () => false);
        // The check throws if called, so an unchanged log is recognised without consulting the
        // game state, and the previous instance is returned.
        Assert.Same(read, ModOrderWatch.Refresh(read, folder.Path, () => throw new InvalidOperationException()));

        // The count now says 3 but only two mods follow, so the reading is incomplete: the look
        // time is recorded, but Last keeps the earlier complete reading.
        var cut = ModOrderWatch.Look(read, new GameLogSnapshot(DateTimeOffset.UnixEpoch, Log.Replace("Active 2 mods", "Active 3 mods")));
        Assert.Equal(DateTimeOffset.UnixEpoch, cut.LogLookedAt);
        Assert.Same(read.Last, cut.Last);
    }

    [Theory]
    [InlineData("L:evsa_map:1.3", false, "Missing/Warning/Trafic")]
    [InlineData("L:evsa_map:1.2 W:2400000001 L:evsa_map-2", false, "Duplicate/Warning/Evsa Map")]
    [InlineData("L:evsa_map:1.2 W:2400000001 L:autre", true, "Foreign/Warning/autre")]
    [InlineData("L:evsa_map:1.2 W:2400000001 L:overdrive-jean-cle", true, "")]
    [InlineData("L:evsa_map:1.2 W:2400000001 L:autre", false, "UnknownAbove/Info/autre")]
    [InlineData("L:autre L:evsa_map:1.2 W:2400000001", false, "")]
    [InlineData("L:evsa_map:1.2 W:2400000001 L:old_map_v3", false, "RetiredActive/Warning/Ancienne carte")]
    [InlineData("L:evsa_map:1.2 W:2400000001 L:evsa_fix", false, "RiskyAbove/Danger/Evsa Fix")]
    [InlineData("L:evsa_fix L:evsa_map:1.2 W:2400000001", true, "ObsoleteStub/Warning/Evsa Fix")]
    public void ModOrderRules_judges_the_active_list(string active, bool onlyListed, string expected)
    {
        // Each entry is "L:name:version" or "W:id"; the name doubles as the identifier, and the
        // version defaults to "1".
        var mods = active.Split(' ').Select(entry => entry.Split(':')).Select(part => new ActiveMod(
            part[0] == "W" ? ActiveModSource.Workshop : ActiveModSource.Local, part[1], part[1], part.Length > 2 ? part[2] : "1")).ToList();
        // Evsa Sons is removed so that its Missing finding does not appear in every case.
        var manifest = Manifest(onlyListed) with { Mods = Manifest().Mods.Where(mod => mod.FileName != "evsa_sons.scs").ToList() };

        var findings = ModOrderRules.Evaluate(manifest, mods);

        Assert.Equal(expected, string.Join(";", findings.Select(f => $"{f.Rule}/{f.Severity}/{f.Mod}")));
    }

    [Fact]
    public async Task Checks_gather_a_changed_mod_and_the_required_ones_missing_into_one_update_set()
    {
        using var game = new MadeGame();
        var checks = new CheckRunner(game.Config(), new ModFileChecker());
        // Reversed bytes give evsa_map.scs the right size but the wrong content; evsa_sons.scs is
        // never written.
        var map = game.Folder.Write(Path.Combine(game.Documents, "mod", "evsa_map.scs"), Payload.Reverse().ToArray());

        var set = CheckRunner.ModUpdateIn(await checks.RunAsync(game.Detector().Detect(), Manifest(), CancellationToken.None));

        Assert.NotNull(set);
        // The changed mod is an update and the missing required one a fresh install. The Workshop
        // mod and Evsa Fix stay out of the set.
        Assert.Equal([("evsa_map.scs", true), ("evsa_sons.scs", false)], set.Fixes.Select(fix => (fix.Mod.FileName, fix.IsUpdate)));
        Assert.All(set.Fixes, fix => Assert.Equal(Path.GetDirectoryName(map), fix.ModFolder));
        // Rest(1) drops the first fix. Rest(2) leaves nothing and returns null rather than an
        // empty set.
        var rest = set.Rest(1);
        Assert.Equal(["evsa_sons.scs"], rest!.Fixes.Select(fix => fix.Mod.FileName));
        Assert.True(rest.IsWithin(set));
        Assert.False(set.IsWithin(rest));
        Assert.Null(set.Rest(2));
        File.WriteAllBytes(map, Payload);
        // With evsa_map matching again, the still-missing evsa_sons alone produces no update set.
        Assert.Null(CheckRunner.ModUpdateIn(await checks.RunAsync(game.Detector().Detect(), Manifest(), CancellationToken.None)));
    }

    private static readonly Uri Api = new("https://api.convoi.example/");

    /// <summary>
    /// An optional copy of the baseline mod under another file name, announcing Payload's hash and
    /// size.
    /// </summary>
    private static ModEntry Cabin(string url) => Mod(new Uri(url), "evsa_cabine.scs") with { Name = "Cabine", Required = false };

    [Fact]
    public async Task Optional_mods_offered_to_the_member_are_read_from_the_mod_folder()
    {
        using var folder = new TempFolder();
        var cabin = Cabin("https://api.convoi.example/v1/mods/evsa_cabine.scs");
        var manifest = Manifest() with { ApiUrl = Api, OptionalMods = [cabin] };

        // The access lists the same file name, size and uppercase hash, so exactly one mod is
        // offered.
        var offered = Assert.Single(OptionalMods.Allowed(manifest, Access(true, "evsa_cabine.scs")));

        Assert.Equal(OptionalModState.Absent, await OptionalMods.StateAsync(offered, folder.Path, CancellationToken.None));
        folder.Write("evsa_cabine.scs", Payload.Reverse().ToArray());
        // Same size but different bytes reads as Different; only an exact match is UpToDate.
        Assert.Equal(OptionalModState.Different, await OptionalMods.StateAsync(offered, folder.Path, CancellationToken.None));
        folder.Write("evsa_cabine.scs", Payload);
        Assert.Equal(OptionalModState.UpToDate, await OptionalMods.StateAsync(offered, folder.Path, CancellationToken.None));
    }

    [Theory]
    [InlineData("https://api.convoi.example/v1/mods/evsa_cabine.scs", null, true, "evsa_cabine.scs", true)]
    [InlineData("https://api.convoi.example/v1/mods/evsa_cabine.scs", null, false, "evsa_cabine.scs", false)]
    [InlineData("https://api.convoi.example/v1/mods/evsa_cabine.scs", null, true, "evsa_cabine2.scs", false)]
    [InlineData("https://api.convoi.example/v1/files/evsa_cabine.scs", null, true, "evsa_cabine.scs", false)]
    [InlineData("https://cdn.convoi.example/mods/evsa_cabine.scs", null, true, "evsa_cabine.scs", false)]
    [InlineData("https://cdn.convoi.example/mods/evsa_cabine.scs", "https://cdn.convoi.example", true, "evsa_cabine.scs", true)]
    public void Optional_mods_are_offered_only_for_a_members_file_the_access_names(
        string url, string? origin, bool allowed, string served, bool offered)
    {
        var manifest = Manifest() with { ApiUrl = Api, OptionalMods = [Cabin(url)] };

        var mods = OptionalMods.Allowed(manifest, Access(allowed, served), origin is null ? [] : [origin]);

        Assert.Equal(offered, mods.Count == 1);
    }

    /// <summary>
    /// The access grants one optional file carrying Payload's size and uppercase hash; only the
    /// allowed flag and file name vary between tests.
    /// </summary>
    private static AccessView Access(bool allowed, string served) =>
        new(allowed, "", new("1", "Jean"), new(true, true, null, true), new(3, 3, null), false)
        {
            OptionalMods = [new OptionalModFile(served, Payload.Length, Hex(Payload).ToUpperInvariant())],
        };

    [Theory]
    [InlineData(false, true, "live", false, false, ModSwitchResult.Disabled, "copy")]
    [InlineData(false, true, "live copy", false, false, ModSwitchResult.Disabled, "copy")]
    [InlineData(false, true, "copy", true, false, ModSwitchResult.Enabled, "live")]
    [InlineData(false, true, "copy", true, true, ModSwitchResult.WaitsForGameToClose, "copy")]
    [InlineData(false, true, "live", true, true, ModSwitchResult.Unchanged, "live")]
    [InlineData(true, true, "live", false, false, ModSwitchResult.Unchanged, "live")]
    [InlineData(false, false, "live", false, false, ModSwitchResult.Unchanged, "live")]
    public void Default_on_mod_is_set_aside_and_brought_back_as_wanted(
        bool required, bool byDefault, string files, bool wanted, bool gameRunning, ModSwitchResult expected, string after)
    {
        using var folder = new TempFolder();
        var mod = Mod(null) with { Required = required, InstallByDefault = byDefault };
        foreach (var file in files.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            folder.Write(file == "live" ? "evsa_map.scs" : "evsa_map.scs.disabled", file);

        var result = OptionalModSwitch.Apply(folder.Path, mod, wanted, gameRunning ? new GameOpen() : new FolderProcessProbe(folder.Combine("game")));

        Assert.Equal(expected, result);
        // Maps the remaining files, sorted by path, to the same tokens as the input, so the
        // comparison checks the final file set.
        Assert.Equal(after, string.Join(" ", Directory.GetFiles(folder.Path).Order().Select(path => path.EndsWith(".disabled") ? "copy" : "live")));
        // HasSetAsideCopy tracks exactly whether the .disabled file exists.
        Assert.Equal(after.Contains("copy"), OptionalModSwitch.HasSetAsideCopy(folder.Path, mod));
    }

    [Fact]
    public async Task WorkshopApi_reads_the_collection_in_its_order_then_the_details_of_its_items()
    {
        var steam = new SteamStandIn(form => form.StartsWith("collectioncount")
            ? """{"response":{"collectiondetails":[{"result":1,"children":[{"publishedfileid":"222","sortorder":2},{"publishedfileid":"111","sortorder":1},{"publishedfileid":"x1"},{"publishedfileid":"333"}]}]}}"""
            : """{"response":{"publishedfiledetails":[{"publishedfileid":"111","result":1,"title":"Trafic","file_size":"2048","time_updated":1700000000,"preview_url":"http://images.example/p.jpg"},{"publishedfileid":"222","result":9},{"publishedfileid":333,"result":1,"file_size":"-5","time_updated":0}]}}""");
        var workshop = new WorkshopApi(new HttpClient(steam));

        var ids = await workshop.GetCollectionItemsAsync("99", CancellationToken.None);
        var files = await workshop.GetFileDetailsAsync(ids, CancellationToken.None);

        // Ordered by sortorder, the non-numeric x1 dropped, and 333 without a sortorder placed
        // last.
        Assert.Equal(["111", "222", "333"], ids);
        // The failed 222 is dropped. 333's missing title falls back to its ID, its size of -5
        // becomes 0 and its zero time becomes null; 111's preview ends as null.
        Assert.Equal(
            [new WorkshopFileInfo("111", "Trafic", 2048, DateTimeOffset.FromUnixTimeSeconds(1700000000), null), new WorkshopFileInfo("333", "333", 0, null, null)],
            files);
        // Form bodies are URL-encoded, so publishedfileids[0] travels as publishedfileids%5B0%5D.
        Assert.Equal(["collectioncount=1&publishedfileids%5B0%5D=99", "itemcount=3&publishedfileids%5B0%5D=111&publishedfileids%5B1%5D=222&publishedfileids%5B2%5D=333"],
            steam.Asked);
        // An empty ID list returns nothing without sending a request; the count stays at 2.
        Assert.Empty(await workshop.GetFileDetailsAsync([], CancellationToken.None));
        Assert.Equal(2, steam.Asked.Count);
    }

    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, "{}", -1)]
    [InlineData(HttpStatusCode.OK, "<html>", 0)]
    public async Task WorkshopApi_reads_a_failed_answer_as_an_error_and_a_bad_body_as_nothing(HttpStatusCode status, string body, int count)
    {
        var workshop = new WorkshopApi(new HttpClient(new SteamStandIn(_ => body, status)));

        // A non-success status throws, while a success with an unreadable body yields an empty
        // list.
        if (count < 0)
            await Assert.ThrowsAsync<HttpRequestException>(() => workshop.GetFileDetailsAsync(["1"], CancellationToken.None));
        else
            Assert.Equal(count, (await workshop.GetFileDetailsAsync(["1"], CancellationToken.None)).Count);
    }

    [Theory]
    [InlineData("111", WorkshopItemState.Installed)]
    [InlineData("222", WorkshopItemState.UpdatePending)]
    [InlineData("333", WorkshopItemState.Downloading)]
    [InlineData("444", WorkshopItemState.Absent)]
    [InlineData("555", WorkshopItemState.Downloading)]
    public void Workshop_state_is_read_from_the_steam_library(string id, WorkshopItemState state)
    {
        using var library = new TempFolder();
        library.Write("steamapps/workshop/appworkshop_270880.acf", """
            "AppWorkshop"
            {
                "WorkshopItemsInstalled"
                {
                    "111" { "manifest" "5" }
                    "222" { "manifest" "6" }
                    "444" { "manifest" "7" }
                }
                "WorkshopItemDetails"
                {
                    "111" { "latest_manifest" "5" }
                    "222" { "latest_manifest" "8" }
                    "333" { "latest_manifest" "9" }
                }
            }
            """);
        foreach (var folder in new[] { "content/270880/111", "content/270880/222", "downloads/270880/555" })
            Directory.CreateDirectory(library.Combine("steamapps", "workshop", folder));

        // 111's installed manifest equals the latest, so it is Installed; 222 is installed at 6
        // against a latest of 8, so UpdatePending. 333 appears only in the details and 555 only as
        // a downloads folder, so both are Downloading. 444 is listed as installed but has no
        // content folder, so it is Absent.
        Assert.Equal(state, WorkshopLocalState.Read(library.Path).GetState(id));
    }

    // Plays the Steam Web API inside the process: nothing leaves the machine.
    private sealed class SteamStandIn(Func<string, string> answer, HttpStatusCode status = HttpStatusCode.OK) : HttpMessageHandler
    {
        public List<string> Asked { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Every request is assumed to carry a form body, since the Workshop calls post forms.
            var form = await request.Content!.ReadAsStringAsync(cancellationToken);
            Asked.Add(form);
            // Each answer uses the same status, with a body chosen from the form that was sent.
            return new HttpResponseMessage(status) { Content = new StringContent(answer(form)) };
        }
    }

    private sealed class Probe(bool running) : IProcessProbe
    {
        /// <summary>
        /// Gives the same answer for every process name.
        /// </summary>
        public bool IsRunning(string processName) => running;
    }

    private sealed class SlowFirstReport : IProgress<DownloadProgress>
    {
        private bool _held;

        public void Report(DownloadProgress value)
        {
            // Sleeps 1.5 s, longer than the 1 s idle timeout in the resume test. Thread.Sleep
            // blocks the caller, so the download's own work stalls with it. Only the first report
            // is held.
            if (!_held) Thread.Sleep(TimeSpan.FromSeconds(1.5));
            _held = true;
        }
    }

    private sealed class Recorder<T> : IProgress<T>
    {
        /// <summary>
        /// Keeps every reported value in arrival order, so Items[^1] is the last report.
        /// </summary>
        public List<T> Items { get; } = [];

        public void Report(T value) => Items.Add(value);
    }
}
