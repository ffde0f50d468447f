/*
 * Tests the music side of the core library. MusicLibrary fetches a song from beside the manifest
 * through VerifiedDownloader and keeps it only when its size and SHA-256 match. MusicPlaylist
 * deals indices in shuffled rounds. RetiredRadio strips matching entries from a live streams file
 * and keeps a backup. The shipped catalogue is checked against its real files. Each test makes its
 * own temporary folder and, where needed, a loopback HTTP server whose request log shows whether a
 * download took place.
 */
using System.Security.Cryptography;
using EvsaNex.Core.Audio;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class MusicTests
{
    /// <summary>
    /// Three entries in the game's text format with CRLF line endings. The removal test expects
    /// entries 0 and 2 to go and entry 1 to remain, renumbered as index 0, with the count line
    /// changed from 3 to 1.
    /// </summary>
    private const string Streams = "SiiNunit\r\n{\r\nlive_stream_def : _nameless.1a2b.3c4d {\r\n stream_data: 3\r\n" +
        " stream_data[0]: \"http://radio.station.example/live|Overdrive|Rock|FR|128|0\"\r\n" +
        " stream_data[1]: \"https://other.fm/stream|Other FM|Pop|EN|128|0\"\r\n" +
        " stream_data[2]: \"https://station.example/radio/hq|Overdrive HQ|Rock|FR|320|0\"\r\n}\r\n\r\n}\r\n";

    /// <summary>
    /// Builds the descriptor from the real bytes, with size as the byte count. The hex hash is
    /// produced in lowercase and then uppercased, so these tests expect the library to accept an
    /// uppercase hash.
    /// </summary>
    private static MusicDownload Song(byte[] bytes, string file = "route66.ogg") =>
        new(file, "Route 66", Convert.ToHexStringLower(SHA256.HashData(bytes)).ToUpperInvariant(), bytes.Length);

    [Fact]
    public async Task MusicLibrary_fetches_a_verified_song_beside_the_manifest_and_keeps_it()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var bytes = RandomNumberGenerator.GetBytes(4096);
        server.Serve("communaute/music/route66.ogg", bytes);
        var manifest = server.Serve("communaute/manifest.json", "{}");
        // The single expected request under communaute/music shows the song is looked up in a
        // music folder beside the manifest's folder.
        var library = new MusicLibrary(new VerifiedDownloader(http), folder.Combine("music"), SiteMirror.BuildMirror);

        Assert.True(await library.EnsureAsync(Song(bytes), manifest, CancellationToken.None));
        // The second call must succeed from the file already kept, since the request log below
        // holds one entry only.
        Assert.True(await library.EnsureAsync(Song(bytes), manifest, CancellationToken.None));

        Assert.Equal(bytes, File.ReadAllBytes(folder.Combine("music", "route66.ogg")));
        Assert.Equal(["/communaute/music/route66.ogg"], server.Requests);
    }

    /// <summary>
    /// Four cases. The first hashes one extra byte, so the content never matches. The second names
    /// a file the server lacks. The third names a file escaping the music folder. The last is
    /// correctly hashed but has a truncated local copy, and it is the only case expected to end
    /// kept.
    /// </summary>
    [Theory]
    [InlineData("route66.ogg", true, false)]
    [InlineData("absent.ogg", false, false)]
    [InlineData("../route66.ogg", false, false)]
    [InlineData("route66.ogg", false, true)]
    public async Task MusicLibrary_keeps_nothing_it_could_not_verify(string file, bool wrongHash, bool shortFileKept)
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var bytes = RandomNumberGenerator.GetBytes(2048);
        server.Serve("music/route66.ogg", bytes);
        // The 100-byte copy fails the declared size, so it must not count as kept; the library has
        // to download over it.
        if (shortFileKept) folder.Write("music/route66.ogg", bytes[..100]);
        // The size is reset to the served length, so in the wrong-hash case only the hash
        // comparison can reject the download.
        var song = Song(wrongHash ? [.. bytes, 1] : bytes, file) with { SizeBytes = bytes.Length };
        var library = new MusicLibrary(new VerifiedDownloader(http), folder.Combine("music"));

        var kept = await library.EnsureAsync(song, server.Serve("manifest.json", "{}"), CancellationToken.None);

        Assert.Equal(shortFileKept, kept);
        Assert.Equal(kept, library.IsKept(song));
        // Only the escaping name is refused before any request; every other case reaches the
        // server.
        Assert.Equal(file.StartsWith(".."), server.Requests.Count == 0);
        Assert.Equal(kept, File.Exists(folder.Combine("music", "route66.ogg")));
        // Nothing may land in the parent folder, which is where the escaping name would resolve.
        Assert.False(File.Exists(folder.Combine("route66.ogg")));
    }

    [Fact]
    public void MusicPlaylist_plays_every_song_once_a_round_and_never_twice_in_a_row()
    {
        // A fixed seed makes the shuffle, and so every round below, repeat identically.
        var playlist = new MusicPlaylist(4, new Random(7));
        int? last = null;
        for (var round = 0; round < 50; round++)
        {
            // Each round of four draws must be a permutation of 0 to 3. Its first draw must differ
            // from the last song of the previous round, which Current holds.
            var drawn = Enumerable.Range(0, 4).Select(_ => playlist.Next()).ToList();
            Assert.Equal([0, 1, 2, 3], drawn.Order());
            Assert.NotEqual(last, drawn[0]);
            last = playlist.Current;
        }

        // After one draw into a new round, Add returns index 4. The current song plus the next
        // four draws must cover all five, so the new index joins the round already in progress.
        playlist.Next();
        Assert.Equal(4, playlist.Add());
        Assert.Equal([0, 1, 2, 3, 4], new[] { playlist.Current!.Value }.Concat(Enumerable.Range(0, 4).Select(_ => playlist.Next())).Order());
        // A single-song playlist still returns 0, while a playlist of zero songs is rejected.
        Assert.Equal(0, new MusicPlaylist(1, new Random(1)).Next());
        Assert.Throws<ArgumentOutOfRangeException>(() => new MusicPlaylist(0, Random.Shared));
    }

    [Fact]
    public void The_retired_radio_is_taken_out_of_live_streams_renumbered_with_a_copy_kept()
    {
        using var folder = new TempFolder();
        // The UTF-8 byte order mark lets the test check that the rewrite writes it back.
        var path = folder.Write("docs/live_streams.sii", [0xEF, 0xBB, 0xBF, .. System.Text.Encoding.UTF8.GetBytes(Streams)]);
        // A game-not-running check and a fixed clock keep the run and its backup name
        // deterministic.
        var radio = new RetiredRadio(() => false, () => new DateTimeOffset(2025, 1, 31, 14, 25, 1, TimeSpan.Zero));

        var result = radio.RemoveFrom(folder.Combine("docs"));

        Assert.Equal(RetiredRadioOutcome.Removed, result.Outcome);
        // The backup must hold the original text; ReadAllText drops the byte order mark when
        // comparing.
        Assert.Equal(Streams, File.ReadAllText(result.Backup!));
        Assert.Equal([0xEF, 0xBB, 0xBF], File.ReadAllBytes(path)[..3]);
        Assert.Equal("SiiNunit\r\n{\r\nlive_stream_def : _nameless.1a2b.3c4d {\r\n stream_data: 1\r\n" +
            " stream_data[0]: \"https://other.fm/stream|Other FM|Pop|EN|128|0\"\r\n}\r\n\r\n}\r\n", File.ReadAllText(path));
        // A second pass finds nothing left to remove, and a folder without the file reports
        // NoFile.
        Assert.Equal(RetiredRadioOutcome.NotThere, radio.RemoveFrom(folder.Combine("docs")).Outcome);
        Assert.Equal(RetiredRadioOutcome.NoFile, radio.RemoveFrom(folder.Combine("absent")).Outcome);
    }

    /// <summary>
    /// Each edit breaks one expected trait: the count, an index, a single count line, the quote
    /// style, the header, or a lone block. The empty case keeps the file valid but reports the game
    /// as running. In every case the file stays unchanged and no backup is written beside it.
    /// </summary>
    [Theory]
    [InlineData("stream_data: 3", "stream_data: 2", RetiredRadioOutcome.UnexpectedFormat)]
    [InlineData("stream_data[2]", "stream_data[3]", RetiredRadioOutcome.UnexpectedFormat)]
    [InlineData(" stream_data: 3", " stream_data: 3\r\n stream_data: 3", RetiredRadioOutcome.UnexpectedFormat)]
    [InlineData("stream_data[1]: \"", "stream_data[1]: '", RetiredRadioOutcome.UnexpectedFormat)]
    [InlineData("SiiNunit", "SiiNunitX", RetiredRadioOutcome.UnexpectedFormat)]
    [InlineData("{\r\nlive", "{\r\nlive_stream_def : x {\r\n}\r\nlive", RetiredRadioOutcome.UnexpectedFormat)]
    [InlineData("", "", RetiredRadioOutcome.GameRunning)]
    public void A_live_streams_file_not_as_the_game_writes_it_or_a_running_game_is_left_untouched(string part, string changed, RetiredRadioOutcome outcome)
    {
        using var folder = new TempFolder();
        var text = part == "" ? Streams : Streams.Replace(part, changed);
        var path = folder.Write("docs/live_streams.sii", text);

        var result = new RetiredRadio(() => true, () => DateTimeOffset.Now).RemoveFrom(folder.Combine("docs"));

        Assert.Equal(outcome, result.Outcome);
        Assert.Equal(text, File.ReadAllText(path));
        Assert.Single(Directory.GetFiles(folder.Combine("docs")));
    }

    /// <summary>
    /// Expected rules: scheme and host compare case-insensitively, a trailing dot on the host and a
    /// www prefix are accepted, and on the bare host only the radio path segment matches, not
    /// "radios". Other schemes and addresses without a scheme are refused.
    /// </summary>
    [Theory]
    [InlineData("https://radio.station.example./live", true)]
    [InlineData("HTTPS://Station.Example/Radio", true)]
    [InlineData("https://www.station.example/radio/hq?x=1", true)]
    [InlineData("https://station.example/radios", false)]
    [InlineData("https://station.example/a-propos", false)]
    [InlineData("ftp://radio.station.example/live", false)]
    [InlineData("radio.station.example/live", false)]
    public void Only_the_community_radio_addresses_count_as_the_retired_station(string address, bool expected) =>
        Assert.Equal(expected, RetiredRadio.IsOverdriveRadio(address));

    [Fact]
    public void The_launchers_shipped_catalogue_parses_and_names_its_songs_by_their_true_size_and_hash()
    {
        // Reads the catalogue copied into the test output. Each song's size and lowercase SHA-256
        // hex must match its file exactly, since the string comparison is case-sensitive.
        var folder = Path.Combine(AppContext.BaseDirectory, "music");
        var catalog = MusicCatalog.Parse(File.ReadAllText(Path.Combine(folder, MusicCatalog.FileName)));

        Assert.NotNull(catalog);
        Assert.All(catalog.Songs, song =>
        {
            var bytes = File.ReadAllBytes(Path.Combine(folder, song.File));
            Assert.Equal(song.SizeBytes, bytes.Length);
            Assert.Equal(song.Sha256, Convert.ToHexStringLower(SHA256.HashData(bytes)));
        });
    }
}
