using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class ModsTests
{
    private static readonly byte[] Payload = RandomNumberGenerator.GetBytes(300_000);

    private static string Hex(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    private static ModEntry Mod(Uri? url, string fileName = "evsa_map.scs", string? sha = null, long? size = null) =>
        new("Evsa Map", "1.2", ModSource.Direct, true, 1, null, fileName, url, sha ?? Hex(Payload), size ?? Payload.Length);

    [Fact]
    public async Task ModInstaller_downloads_verifies_and_installs_a_mod_and_refuses_a_wrong_hash()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var installer = new ModInstaller(new VerifiedDownloader(http), new ModFileChecker(), new FolderProcessProbe(folder.Combine("game")));
        var mods = folder.Combine("mods");
        var steps = new Recorder<ModInstallProgress>();

        await installer.InstallAsync(Mod(server.Serve("mods/evsa_map.scs", Payload), sha: Hex(Payload).ToUpperInvariant()), mods, steps, CancellationToken.None);

        Assert.Equal(Payload, File.ReadAllBytes(Path.Combine(mods, "evsa_map.scs")));
        Assert.Equal(new ModInstallProgress(ModInstallStep.Done, Payload.Length, Payload.Length), steps.Items[^1]);
        var wrong = Mod(server.Serve("mods/evsa_sons.scs", Payload), "evsa_sons.scs", sha: Hex([1, 2, 3]));
        var refused = await Assert.ThrowsAsync<ModVerificationException>(() => installer.InstallAsync(wrong, mods, null, CancellationToken.None));
        Assert.Equal(ModVerificationFailure.WrongHash, refused.Failure);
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
        var url = server.Serve("mods/a.scs", [.. Payload, .. new byte[extraBytes]], status);
        var target = folder.Combine("a.scs");

        var error = await Record.ExceptionAsync(() => new VerifiedDownloader(http).DownloadAsync(
            url, target, Payload.Length, wrongHash ? Hex([0]) : Hex(Payload), null, CancellationToken.None));

        Assert.Equal(expected, error is ModVerificationException refused ? refused.Failure.ToString() : error?.GetType().Name);
        Assert.Empty(Directory.GetFiles(folder.Path));
    }

    [Fact]
    public async Task VerifiedDownloader_passes_a_refused_file_to_the_next_address()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var target = folder.Combine("a.scs");

        await new VerifiedDownloader(http).DownloadFirstAsync(
            [server.Serve("bad/a.scs", Payload.Reverse().ToArray()), server.Serve("good/a.scs", Payload)],
            target, Payload.Length, Hex(Payload), null, CancellationToken.None);

        Assert.Equal(Payload, File.ReadAllBytes(target));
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

        var refused = await Assert.ThrowsAsync<ModAccessDeniedException>(() => new VerifiedDownloader(http).DownloadAsync(
            server.Serve("mods/a.scs", body, 403), folder.Combine("a.scs"), Payload.Length, Hex(Payload), null,
            CancellationToken.None, new AuthenticationHeaderValue("Bearer", "t")));

        Assert.Equal(code, refused.Code);
    }

    [Fact]
    public async Task VerifiedDownloader_starts_over_when_a_resume_is_answered_with_the_whole_file()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var target = folder.Combine("a.scs");
        folder.Write("a.scs.part", Payload[..1000].Reverse().ToArray());
        folder.Write("a.scs.part.resume", JsonSerializer.SerializeToUtf8Bytes(new VerifiedDownloader.ResumeMarker(Hex(Payload), Payload.Length)));

        await new VerifiedDownloader(http).DownloadAsync(
            server.Serve("mods/a.scs", Payload), target, Payload.Length, Hex(Payload), null, CancellationToken.None, resumable: true);

        Assert.Equal(Payload, File.ReadAllBytes(target));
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

        Assert.Equal(kept, VerifiedDownloader.KeptLength(part, marker, "abcd", 300));
        Assert.Equal(kept > 0, File.Exists(part) && File.Exists(marker));
    }

    [Fact]
    public async Task Sha256File_hashes_in_chunks_and_reports_the_running_total()
    {
        using var folder = new TempFolder();
        var bytes = RandomNumberGenerator.GetBytes(2 * 1024 * 1024 + 512);
        var read = new Recorder<long>();

        var hash = await Sha256File.ComputeAsync(folder.Write("f.scs", bytes), read, CancellationToken.None);

        Assert.Equal(Hex(bytes), hash);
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

    private const string Log = """
        00:00:00.000 : New profile selected: 'Jean'
        00:00:03.100 : [mods] Active 2 mods (local: 1, workshop: 1)
        00:00:03.101 : [mods] Active local mod evsa_map (name: Evsa Map, version: 1.0, author: Evsa)
        00:00:03.102 : [mods] Active workshop mod ID 2400000001 (name: Trafic, version: 2.1, author: X)
        00:00:04.000 : [sys] ready
        """;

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

        var reading = ModOrderWatch.Refresh(new ModOrderSettings(), folder.Path, () => false).Last!;
        var findings = ModOrderRules.Evaluate(Manifest(), reading.Mods);

        Assert.Equal("Jean", reading.Profile);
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

        Assert.Same(empty, ModOrderWatch.Refresh(empty, folder.Path, () => true));
        var read = ModOrderWatch.Refresh(empty, folder.Path, () => false);
        Assert.Same(read, ModOrderWatch.Refresh(read, folder.Path, () => throw new InvalidOperationException()));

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
        var mods = active.Split(' ').Select(entry => entry.Split(':')).Select(part => new ActiveMod(
            part[0] == "W" ? ActiveModSource.Workshop : ActiveModSource.Local, part[1], part[1], part.Length > 2 ? part[2] : "1")).ToList();
        var manifest = Manifest(onlyListed) with { Mods = Manifest().Mods.Where(mod => mod.FileName != "evsa_sons.scs").ToList() };

        var findings = ModOrderRules.Evaluate(manifest, mods);

        Assert.Equal(expected, string.Join(";", findings.Select(f => $"{f.Rule}/{f.Severity}/{f.Mod}")));
    }

    private sealed class Probe(bool running) : IProcessProbe
    {
        public bool IsRunning(string processName) => running;
    }

    private sealed class Recorder<T> : IProgress<T>
    {
        public List<T> Items { get; } = [];

        public void Report(T value) => Items.Add(value);
    }
}
