using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Media;
using System.Windows.Threading;
using EvsaNex.Core.Audio;
using EvsaNex.Core.IO;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.Services;

/// <summary>
/// Plays the menu music: every song embedded in the launcher, unpacked to the music folder
/// of the application data on first use and read from there afterwards — WPF media playback
/// needs a real file.
///
/// The fade is a volume target walked towards in steps while one is in flight, and the timer
/// stops once the target is reached.
/// </summary>
public sealed class LauncherMusicPlayer
{
    public MusicCatalog? Catalog { get; }
    /// <summary>
    /// Unavailable once consecutive failures reach the song count, meaning every song failed in
    /// turn.
    /// </summary>
    public bool IsAvailable => Catalog is not null && (_playlist is null || _failuresInARow < _songs.Count);

    /// <summary>
    /// Null between songs and after stopping, since _hasSong is false then.
    /// </summary>
    public string? NowPlaying => _hasSong && _playlist?.Current is int current ? _songs[current].Title : null;

    /// <summary>
    /// Hot-plugs one downloaded song into the running playlist.
    /// </summary>
    public void AddDownloaded(MusicSong song)
    {
        // A duplicate of a shipped song is possible: one entry per file keeps the playlist
        // from playing it twice.
        if (Catalog is null || _songs.Any(known => string.Equals(known.File, song.File, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        _songs.Add(song);
        // The playlist only needs to grow by one slot; the song is appended at the end of _songs
        // to keep indices aligned.
        _playlist?.Add();
        // A new song gives playback another chance after earlier failures.
        _failuresInARow = 0;
    }

    /// <summary>The playable songs, mutated only from the UI thread when a download lands.</summary>
    public IReadOnlyList<MusicSong> Songs => _songs;

    /// <summary>Raised when the player moves to another song or stops, so the Now playing view can rebind.</summary>
    public event Action? Changed;
    private readonly AppPaths _paths;
    private readonly ILog _log;
    private readonly MediaPlayer _player = new();
    private readonly DispatcherTimer _timer = new() { Interval = Step };
    private readonly Stopwatch _clock = new();
    private readonly List<MusicSong> _songs = [];

    private MusicPlaylist? _playlist;
    private MusicCue _cue = new(false, 0, TimeSpan.Zero);
    private double _volume;
    private bool _isLoaded;
    private bool _isPlaying;
    private bool _hasSong;
    private int _failuresInARow;

    private static readonly TimeSpan Step = TimeSpan.FromMilliseconds(50);
    private const string ResourcePrefix = "music/";
    private const string Folder = "music";

    public LauncherMusicPlayer(AppPaths paths, ILog log)
    {
        _paths = paths;
        _log = log;

        // The catalog orders the songs: the audio itself ships in the exe.
        var manifest = ReadResource("music.json");
        Catalog = manifest is null ? null : MusicCatalog.Parse(System.Text.Encoding.UTF8.GetString(manifest));
        _songs.AddRange(Catalog?.Songs ?? []);
        // Starts silent; Tick raises the volume towards the cue.
        _player.Volume = 0;
        _player.MediaEnded += (_, _) => Advance(playNext: true);
        _player.MediaFailed += (_, e) =>
        {
            _log.Info("Music song unavailable: " + e.ErrorException?.Message);
            _failuresInARow++;
            Advance(playNext: true);
        };
        // Any song that opens resets the failure streak.
        _player.MediaOpened += (_, _) => _failuresInARow = 0;
        _timer.Tick += (_, _) => Tick();
    }

    /// <summary>
    /// Applies the cue: its state changes once, its fade ramps in steps.
    /// </summary>
    public void Apply(MusicCue cue)
    {
        _cue = cue;
        // The cue is stored even when nothing plays, so a later Tick uses the latest one.
        if (Catalog is null || !IsAvailable)
        {
            return;
        }

        if (cue.ShouldPlay && !_isLoaded)
        {
            _isLoaded = true;
            // Playlist built lazily on the first play cue, sized to the songs known at that
            // moment.
            _playlist = new MusicPlaylist(_songs.Count, Random.Shared);
            Advance(playNext: true);
        }

        if (!_timer.IsEnabled && _isLoaded)
        {
            // Restarted so the first tick measures from now, not from the last time the timer ran.
            _clock.Restart();
            _timer.Start();
        }
    }

    /// <summary>Releases the file and stops the timer.</summary>
    public void Stop()
    {
        _timer.Stop();
        _player.Stop();
        _player.Close();
        _isPlaying = false;
    }

    /// <summary>
    /// Opens the next song of the playlist. The music is optional, an absent file passes the turn
    /// rather than crash the launcher: when no song plays at all — no audio device, unreadable
    /// files —, the whole player steps down instead of spinning its timer forever.
    /// </summary>
    private void Advance(bool playNext)
    {
        if (Catalog is null || _playlist is null || !playNext)
        {
            return;
        }

        _isPlaying = false;
        _hasSong = false;
        // Each failed song counts towards the streak, so the loop ends after at most one failure
        // per song.
        while (IsAvailable)
        {
            var song = _songs[_playlist.Next()];
            var path = FileOf(song);
            if (path is null)
            {
                _failuresInARow++;
                continue;
            }

            try
            {
                _player.Open(new Uri(path));
                _hasSong = true;
                break;
            }
            catch (Exception exception) when (exception is InvalidOperationException
                or UriFormatException or NotSupportedException)
            {
                _log.Info($"Music {song.Id} not opened: {exception.Message}");
                _failuresInARow++;
                continue;
            }
        }

        if (!IsAvailable)
        {
            _log.Info("Music unavailable: no song could be played (no audio device or unreadable files).");
            Stop();
        }

        Changed?.Invoke();
        // Immediate tick starts playback without waiting a timer step.
        Tick();
    }

    private void Tick()
    {
        if (!_hasSong)
        {
            return;
        }

        var elapsed = _clock.Elapsed;
        _clock.Restart();

        if (_cue.ShouldPlay && !_isPlaying)
        {
            _player.Play();
            _isPlaying = true;
        }

        // The step is scaled to the larger of the current and target levels, so the fade
        // covers the cue's duration both upwards and downwards.
        var target = Math.Max(_cue.Volume, _volume);
        // With fade 2 s, a 50 ms step and target 0.8, the step is 0.02; zero fade or zero target
        // jumps in one step.
        var span = _cue.Fade <= TimeSpan.Zero || target <= 0 ? 1 : elapsed.TotalSeconds / _cue.Fade.TotalSeconds * target;
        // Clamped at the cue volume so a step never overshoots.
        _volume = _volume < _cue.Volume ? Math.Min(_cue.Volume, _volume + span) : Math.Max(_cue.Volume, _volume - span);
        _player.Volume = _volume;

        // Fade-out finished: pause rather than stop, so the position is kept for a later play cue.
        if (!_cue.ShouldPlay && _volume <= 0)
        {
            if (_isPlaying)
            {
                _player.Pause();
                _isPlaying = false;
            }

            _timer.Stop();
            return;
        }

        // Tolerance because repeated floating-point steps may not land exactly on the target.
        if (_cue.ShouldPlay && Math.Abs(_volume - _cue.Volume) < 0.0001)
        {
            _timer.Stop();
        }
    }

    /// <summary>
    /// The song on disk, unpacked when needed: every launch checks the file's size and hash
    /// against the catalog, so an update replaces the file and a missing one is restored.
    /// </summary>
    private string? FileOf(MusicSong song)
    {
        var path = Path.Combine(_paths.Root, Folder, song.File);
        try
        {
            if (IsCurrent(path, song))
            {
                return path;
            }

            var bytes = ReadResource(song.File);
            if (bytes is null)
            {
                return null;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Atomic write so an interrupted unpack fails the hash check next launch instead of
            // playing a truncated file.
            AtomicFile.WriteAllBytes(path, bytes);
            return path;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _log.Error($"Music {song.Id} could not be written", exception);
            return null;
        }
    }

    private static bool IsCurrent(string path, MusicSong song)
    {
        // Size check first avoids hashing a file that already differs.
        if (!File.Exists(path) || new FileInfo(path).Length != song.SizeBytes)
        {
            return false;
        }

        using var stream = File.OpenRead(path);
        return string.Equals(Convert.ToHexStringLower(SHA256.HashData(stream)), song.Sha256,
            StringComparison.OrdinalIgnoreCase);
    }

    private static byte[]? ReadResource(string file)
    {
        using var stream = typeof(LauncherMusicPlayer).Assembly.GetManifestResourceStream(ResourcePrefix + file);
        if (stream is null)
        {
            return null;
        }

        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
}
