using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;
using EvsaNex.Core.Audio;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The launcher's music as the member sees and hears it: whether it plays and its volume. Every value here
/// is read from <see cref="AppSettings"/> and every change is saved immediately.
/// </summary>
/// <remarks>
/// <para>Music starts and stops from here only. Closing the launcher stops it.</para>
/// </remarks>
public sealed class AudioViewModel : ObservableObject
{
    /// <summary>How often the game is looked for, to stop the music while it runs and bring it back after.</summary>
    private static readonly TimeSpan GamePollInterval = TimeSpan.FromSeconds(2);

    private readonly LauncherServices _services;
    private readonly Func<AppSettings> _getSettings;
    private readonly Action<AppSettings> _saveSettings;

    /// <summary>The music's own settings, current from the window up.</summary>
    private AudioSettings _settings;

    /// <summary>The music, which is local playback and so lives in the app rather than the core.</summary>
    private readonly LauncherMusicPlayer _music;

    /// <summary>The downloader behind the songs of the playlist.</summary>
    private readonly MusicLibrary _library;

    /// <summary>
    /// The address the community manifest was read from, or null when it was not read from an address.
    /// Songs are downloaded only when there is one.
    /// </summary>
    private Uri? _manifestAddress;

    /// <summary>
    /// The songs the manifest names, in the order they are to be fetched. Empty until a manifest has been read.
    /// </summary>
    private IReadOnlyList<MusicDownload> _playlist = [];

    /// <summary>Cancels the current round of downloads when the music should no longer play.</summary>
    private volatile CancellationTokenSource? _runStop;

    /// <summary>True while the wanted songs are being fetched, so a second call does not start a second round</summary>
    private bool _downloading;

    /// <summary>True once every wanted song has been fetched, so no further round is started</summary>
    private bool _downloadsDone;

    /// <summary>Whether the game was running at the last look</summary>
    private bool _wasGameRunning;

    /// <summary>True while the launcher window is there to hear it</summary>
    private volatile bool _isWindowShown;

    /// <summary>True while the program is being installed</summary>
    private volatile bool _isInstalling;

    /// <summary>True once the window is closed, so no playback or download is started after that</summary>
    private bool _isClosed;

    /// <summary>Looks now and then whether the game is running</summary>
    private readonly DispatcherTimer _gamePoll = new() { Interval = GamePollInterval };

    /// <summary>The window's dispatcher, where music and its settings are touched from</summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    /// <summary>Cancels the song downloads when the window closes</summary>
    private readonly CancellationTokenSource _downloadsStop = new();

    /// <summary>
    /// Creates the sound settings of the launcher window.
    /// </summary>
    /// <param name="services">Where the music is read from and downloaded to, and what is known.</param>
    /// <param name="getSettings">Where the saved settings are read.</param>
    /// <param name="saveSettings">Where a change to them is saved.</param>
    public AudioViewModel(
        LauncherServices services,
        Func<AppSettings> getSettings,
        Action<AppSettings> saveSettings)
    {
        _services = services;
        _getSettings = getSettings;
        _saveSettings = saveSettings;
        // Saved values are clamped into range before use, so a level outside zero to one never
        // reaches the player.
        _settings = getSettings().Audio.Clamped();

        _music = new LauncherMusicPlayer(services.Paths, services.Log);
        _library = new MusicLibrary(services.Files, Path.Combine(services.Paths.Root, "music"), SiteMirror.BuildMirror);
        _music.Changed += () =>
        {
            Raise(nameof(IsMusicAvailable));
            Raise(nameof(MusicHint));
            // This makes the toggle command re-check whether it can run, now that the music may
            // have become available or gone.
            CommandManager.InvalidateRequerySuggested();
        };
        ToggleMusicCommand = new RelayCommand(() => MusicMuted = !MusicMuted, () => IsMusicAvailable);

        _gamePoll.Tick += (_, _) =>
        {
            var running = IsGameRunning();
            // The poll acts only when the game starts or stops, so the cue is not re-applied every
            // two seconds.
            if (running == _wasGameRunning)
                return;
            _wasGameRunning = running;
            FollowMusic();
        };
        _gamePoll.Start();
    }

    /// <summary>Switches the music off or back on, offered only when the music can be played.</summary>
    public ICommand ToggleMusicCommand { get; }

    /// <summary>
    /// Whether the music is silent. Mute and volume are separate: switching the music off keeps the level it had.
    /// </summary>
    public bool MusicMuted
    {
        get => _settings.MusicMuted;
        set => Change(_settings with { MusicMuted = value });
    }

    /// <summary>
    /// How loud the music is, as a fraction from zero to one, saved as it moves.
    /// </summary>
    /// <remarks>Moving the volume above zero unmutes it.</remarks>
    public double MusicLevel
    {
        get => _settings.MusicLevel;
        set
        {
            // Changes smaller than half a hundredth are ignored, and stored levels are rounded to
            // two places. A slider move from 0.50 to 0.503 is dropped, and 0.507 is saved as 0.51.
            // This keeps a slider drag from saving the file at every pixel.
            if (Math.Abs(value - _settings.MusicLevel) < 0.005)
                return;
            // Muting survives only when the new level is zero or below and the music was already
            // muted. Any level above zero unmutes, while dragging to zero leaves the mute state as
            // it was.
            Change(_settings with
            {
                MusicLevel = Math.Round(value, 2),
                MusicMuted = value <= 0 && _settings.MusicMuted,
            });
        }
    }

    /// <summary>False when the music cannot be played on this PC, which the window then says rather than
    /// letting the volume silently do nothing.</summary>
    public bool IsMusicAvailable => _music.IsAvailable;

    /// <summary>What the mute control says to do next, so it never claims to be something it is not.</summary>
    public string MusicHint =>
        IsMusicAvailable
            ? (MusicMuted
                ? "Remettre la musique"
                : _music.NowPlaying is { } song ? Messages.MusicMuteWithTitle(song) : "Couper la musique")
            : "Musique indisponible sur ce PC (aucune sortie audio, ou Windows ne lit pas le fichier)";

    /// <summary>Where the music comes from and who makes it, beside the music's own toggle.</summary>
    public string Credit => _music.Catalog?.Credit ?? string.Empty;

    /// <summary>
    /// Tells this view model whether the launcher window is being shown.
    /// </summary>
    /// <param name="isShown">True while this window is shown — shown and not minimised.</param>
    public void SetWindow(bool isShown)
    {
        _isWindowShown = isShown;
        FollowMusic();
    }

    /// <summary>
    /// Tells this view model the program is (or is no longer) being installed; the music stops for as long
    /// as that runs.
    /// </summary>
    /// <param name="isInstalling">True while an install is running.</param>
    public void SetInstalling(bool isInstalling)
    {
        _isInstalling = isInstalling;
        FollowMusic();
    }

    /// <summary>
    /// Stops the music and the downloads, for when the launcher window closes: the music belongs to
    /// the launcher being there to hear it.
    /// </summary>
    public void Close()
    {
        // Closing is flagged before anything is cancelled, so a round that is just finishing does
        // not start the music or another round.
        _isClosed = true;
        _downloadsStop.Cancel();
        _gamePoll.Stop();
        _music.Stop();
    }

    /// <summary>
    /// Takes over the music's settings after a command-line override was applied on top of them.
    /// </summary>
    /// <param name="saved">The settings the overrides were applied on top of, read fresh from disk.</param>
    public void UseSavedSettings(AudioSettings saved)
    {
        _settings = saved.Clamped();
        // An empty property name tells the window to refresh every binding.
        Raise(string.Empty);
        FollowMusic();
    }

    /// <summary>
    /// Hands over the community manifest: its playlist, and the address it was read from.
    /// </summary>
    /// <remarks>Nothing already being played or downloaded is restarted.</remarks>
    /// <param name="manifest">The manifest just read.</param>
    /// <param name="manifestLocation">Where it was read from — songs are downloaded only when it is an address.</param>
    public void SetManifest(CommunityManifest? manifest, string? manifestLocation = null)
    {
        // A missing manifest or playlist is treated as an empty playlist.
        IReadOnlyList<MusicDownload> playlist = manifest?.Playlist ?? [];
        // The song address is set only when the location is a web address that also parses as an
        // absolute URI. A file path leaves it null.
        var address = manifestLocation is not null
            && ManifestLoader.IsWebAddress(manifestLocation)
            && Uri.TryCreate(manifestLocation, UriKind.Absolute, out var parsed)
                ? parsed
                : null;

        // The finished flag is cleared only when the address or the songs differ. Handing over the
        // same manifest again does not start a fresh round of downloads.
        if (address != _manifestAddress
            || !playlist.SequenceEqual(_playlist))
        {
            _manifestAddress = address;
            _playlist = playlist;
            _downloadsDone = false;
        }

        FollowMusic();
    }

    /// <summary>
    /// Whether the game is running now.
    /// </summary>
    /// <returns>True while the game's process exists.</returns>
    private bool IsGameRunning() => _services.Processes.IsRunningQuick("amtrucks");

    /// <summary>
    /// Starts, stops or turns the music down according to the music rules, and starts fetching the playlist
    /// while the music plays; otherwise stops the current round of downloads.
    /// </summary>
    private void FollowMusic()
    {
        if (_isClosed)
            return;

        var cue = MusicRules.Cue(
            new MusicFacts(
                HasSongs: _music.Catalog is not null && _music.IsAvailable,
                IsAutomatedRun: _services.Options.IsAutomatedRun,
                IsWindowShown: _isWindowShown,
                IsGameRunning: IsGameRunning(),
                IsInstalling: _isInstalling),
            _settings);

        _music.Apply(cue);

        if (cue.ShouldPlay)
            StartDownloads();
        else
        {
            // The run's token source may be disposed by the finishing round, so a late cancel is
            // allowed to find it gone.
            try { _runStop?.Cancel(); }
            catch (ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// Fetches the songs of the playlist of the community manifest that are not there yet, only when the
    /// manifest was read from an address.
    /// </summary>
    private void StartDownloads()
    {
        // Only one round runs at a time, and none runs once every song is fetched, after closing,
        // or in an automated run.
        if (_downloading || _downloadsDone || _isClosed || _services.Options.IsAutomatedRun)
            return;
        // With no web address to fetch from, or nothing to fetch, no round starts and the done
        // flag stays as it is.
        if (_manifestAddress is not { } address || _playlist.Count == 0)
            return;

        _downloading = true;

        // The token is linked to the window's own, so closing the window also cancels this round.
        var run = CancellationTokenSource.CreateLinkedTokenSource(_downloadsStop.Token);
        _runStop = run;

        // Songs the player already knows are skipped, matched by file name whatever the case. The
        // list is taken here on the dispatcher, before the background task starts.
        var songs = _playlist
            .Where(song => song.CanBeDownloaded
                && _music.Songs.All(known => !string.Equals(
                    known.File,
                    song.File,
                    StringComparison.OrdinalIgnoreCase)))
            .ToList();
        // Every downloaded song is given the licence of the first catalogue song, or an empty one
        // when there is no catalogue.
        var licence = _music.Catalog?.Songs.FirstOrDefault()?.Licence ?? string.Empty;

        _ = Task.Run(async () =>
        {
            var finished = true;
            try
            {
                foreach (var song in songs)
                {
                    // The rules are read again before each song, because the game or an install
                    // can start while a round is running.
                    if (run.IsCancellationRequested || !DownloadsMayRun())
                    {
                        finished = false;
                        break;
                    }

                    if (await _library.EnsureAsync(song, address, run.Token).ConfigureAwait(false))
                    {
                        // Each song is handed to the dispatcher under its own name.
                        var saved = song;
                        await _dispatcher.InvokeAsync(() =>
                            _music.AddDownloaded(MusicSong.Downloaded(saved, licence)));
                    }
                }
            }
            catch (OperationCanceledException)
            {
                finished = false;
            }
            catch (Exception exception)
            {
                _services.Log.Error("Music downloads stopped", exception);
            }
            finally
            {
                // The flags are reset on the window's dispatcher, the same thread that reads them
                // in StartDownloads. The token source is disposed only once nothing will cancel it
                // from there.
                await _dispatcher.InvokeAsync(() =>
                {
                    _downloading = false;
                    // Only a loop that ran through every song counts as finished. A cancellation
                    // or a stop before a song leaves it false, so a later round may resume. Any
                    // other error still leaves it true, so no further round is started after it.
                    _downloadsDone = finished;
                    _runStop = null;
                    run.Dispose();

                    // A round cut short re-checks the rules here, so the downloads pick up again
                    // if the music is meant to play once more.
                    if (!finished && !_isClosed)
                        FollowMusic();
                });
            }
        });
    }

    /// <summary>Whether the downloads may go on, looked at again before each song.</summary>
    private bool DownloadsMayRun() => MusicRules.DownloadsMayRun(
        new MusicFacts(
            HasSongs: true,
            IsAutomatedRun: _services.Options.IsAutomatedRun,
            IsWindowShown: _isWindowShown,
            IsGameRunning: IsGameRunning(),
            IsInstalling: _isInstalling),
        _settings);

    /// <summary>
    /// Changes the music's settings and saves the whole settings file.
    /// </summary>
    /// <param name="changed">The new music settings.</param>
    private void Change(AudioSettings changed)
    {
        _settings = changed.Clamped();
        // The whole settings are read fresh and only the audio part is replaced, so other sections
        // saved meanwhile are kept.
        _saveSettings(_getSettings() with { Audio = _settings });
        Raise(string.Empty);
        FollowMusic();
    }
}
