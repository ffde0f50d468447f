using System.IO;
using System.Net.Http;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Update;

using UpdateHandOver = System.Func<string, string?, string, EvsaNex.Core.Update.HandOverResult>;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The launcher's own updates: checking for a new version, downloading it with a progress bar,
/// and handing over. The download is verified against the sha256 the feed announces, the new
/// launcher is started before anything is committed, and the previous copy is only deleted by
/// the new one once it has been stable for a while.
/// </summary>
public sealed class UpdateViewModel : ObservableObject
{
    /// <summary>
    /// <paramref name="install"/> is null for a copy launched straight from a build, which
    /// therefore never offers to replace itself with something from the network.
    /// </summary>
    private readonly UpdateClient client;
    private readonly UpdateInstaller installer;
    private readonly FolderUpdateInstaller folderInstaller;
    private readonly string feedUrl;
    private readonly System.Version current;
    private readonly LauncherInstall? install;

    /// <summary>The path under which the launcher is running now.</summary>
    private readonly string exePath;
    private readonly ILog log;
    private readonly UpdateHandOver handOver;

    private UpdateFeed? _feed;
    private UpdateKind _kind;
    private bool _isPromptOpen;
    private bool _isBusy;
    private bool _isSample;
    private bool _isHealthy;
    private double _progress;
    private string _progressText;
    private string _status;
    private ICommand? install_;
    private ICommand? postpone;
    private ICommand? check;

    public UpdateViewModel(
        UpdateClient client,
        UpdateInstaller installer,
        FolderUpdateInstaller folderInstaller,
        string feedUrl,
        System.Version current,
        LauncherInstall? install,
        ILog log,
        UpdateHandOver handOver)
    {
        this.client = client;
        this.installer = installer;
        this.folderInstaller = folderInstaller;
        this.feedUrl = feedUrl;
        this.current = current;
        this.install = install;
        this.log = log;
        this.handOver = handOver;
        // Null for a build, because install is null there; MarkStartedHealthy relies on that to
        // skip marking and sweeping, despite the non-null suppression.
        exePath = install?.ExePath!;
        _progressText = string.Empty;
        _status = string.Empty;
    }

    /// <summary>Raised when whether the prompt is required or postponable changes.</summary>
    public event Action? RequirementChanged;
    /// <summary>
    /// Installing needs an offered feed and no download in progress; exceptions the command does
    /// not handle itself go to Report rather than escaping the dispatcher.
    /// </summary>
    public ICommand InstallCommand => install_ ??= new RelayCommand(InstallAsync, () => _feed is not null && !IsBusy, Report);
    /// <summary>
    /// Only while the update is not required and nothing is running, so a required update cannot be
    /// dismissed.
    /// </summary>
    public ICommand PostponeCommand => postpone ??= new RelayCommand(() => IsPromptOpen = false, () => CanPostpone);
    public ICommand CheckCommand => check ??= new RelayCommand(() => CheckAsync(isManual: true), () => !IsBusy, Report);

    public bool IsPromptOpen
    {
        get => _isPromptOpen;
        private set => Set(ref _isPromptOpen, value);
    }

    public bool IsRequired => _kind == UpdateKind.Required;
    public bool CanPostpone => !IsRequired && !IsBusy;
    public string Title => IsRequired ? "Mise à jour obligatoire" : "Mise à jour disponible";
    public string VersionLine => _feed is null ? string.Empty : Messages.UpdateVersionLine(_feed.Version, current);
    public string Notes => _feed?.Notes ?? string.Empty;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (Set(ref _isBusy, value))
            {
                Raise(nameof(CanPostpone));
                // Commands whose CanExecute reads IsBusy would otherwise keep their old enabled
                // state until the next input event.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public double Progress
    {
        get => _progress;
        private set => Set(ref _progress, value);
    }

    public string ProgressText
    {
        get => _progressText;
        private set => Set(ref _progressText, value);
    }

    public string Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    /// <summary>
    /// A design-time sample: the real one is constructed by the composition root with live
    /// services, and a design surface has none of those.
    /// </summary>
    public void ShowSample(double fraction)
    {
        _isSample = true;
        IsPromptOpen = true;
        // IsBusy is set so the sample shows the progress bar, and CanPostpone and the commands
        // behave as during a real download.
        IsBusy = true;
        Progress = fraction;
        // With 18,000,000 as the total, a fraction of 0.5 shows 9,000,000 bytes received.
        ProgressText = Messages.DownloadProgress((long)(fraction * 18_000_000), 18_000_000);
    }

    /// <summary>
    /// Asks the network whether a newer launcher is published, and opens the prompt if one is.
    /// A manual check sets a status either way — otherwise it would look broken when there is
    /// nothing to do — while the automatic one stays silent.
    /// </summary>
    public async Task CheckAsync(bool isManual)
    {
        // A sample has no live services, so a check would reach a network it was never given.
        if (_isSample)
        {
            return;
        }

        // Before the network and whatever it costs: a first run of a replaced copy has to
        // undo itself even offline, and even when there is no update feed configured.
        SweepLeftovers();

        if (string.IsNullOrWhiteSpace(feedUrl))
        {
            Status = isManual ? "Aucune adresse de mise à jour n'est configurée dans cette version." : string.Empty;
            return;
        }

        Status = isManual ? "Vérification des mises à jour…" : string.Empty;

        try
        {
            // The fetch starts on a pool thread so the dispatcher stays free while the request is
            // set up.
            var feed = await Task.Run(() => client.GetFeedAsync(feedUrl));
            var kind = UpdateFeedParser.Evaluate(feed, current);
            // The version a check decided on, so a member with an outdated launcher who writes
            // in can be asked which one they ran.
            log.Info($"Update feed: offers {feed.Version}, running {current} -> {kind}.");
            // Only an actual offer is kept, so InstallCommand stays disabled when the launcher is
            // current.
            _feed = kind == UpdateKind.None ? null : feed;
            // SetKind raises IsRequired and CanPostpone before the prompt opens, so the prompt
            // never shows with the previous urgency.
            SetKind(kind);
            Raise(nameof(Title));
            Raise(nameof(VersionLine));
            Raise(nameof(Notes));
            Status = kind == UpdateKind.None && isManual ? "Le lanceur est à jour." : string.Empty;
            // A check that finds nothing closes a prompt left open by an earlier check.
            IsPromptOpen = kind != UpdateKind.None;
            CommandManager.InvalidateRequerySuggested();
        }
        catch (UpdateFeedException exception)
        {
            log.Error("Update check failed: " + exception.Reason);
            // The automatic check fails silently; only a manual one shows the reason.
            Status = isManual ? exception.Reason : string.Empty;
        }
    }

    private async Task InstallAsync()
    {
        if (_feed is not { } feed)
        {
            return;
        }

        // A copy launched from a build has no install to replace.
        if (install is null)
        {
            Status = "Cette copie du lanceur ne peut pas se remplacer elle-même. Télécharge la nouvelle version à la main.";
            return;
        }

        if (CannotInstall(feed, install) is { } reason)
        {
            Status = reason;
            return;
        }

        // Busy from here keeps SweepLeftovers from deleting the files this download is staging.
        IsBusy = true;
        Status = "Téléchargement de la nouvelle version…";
        var progress = new Progress<DownloadProgress>(value =>
        {
            Progress = value.Fraction;
            ProgressText = Messages.DownloadProgress(value.BytesReceived, value.TotalBytes);
        });

        try
        {
            string handoffPath;
            string? sha256;

            if (install.IsFolder)
            {
                handoffPath = await Task.Run(() => DownloadFolderAsync(feed, install.ExePath, progress));
                // A folder pack carries no whole-file hash to hand over, so none is passed.
                sha256 = null;
            }
            else
            {
                handoffPath = await Task.Run(() => DownloadExeAsync(feed, install.ExePath, progress));
                sha256 = feed.Sha256;
            }

            log.Info($"Launcher {feed.Version} downloaded and verified; handing over to {handoffPath}.");
            Status = "Installation… le lanceur redémarre.";
            // The version is passed as three parts, such as 2.4.1, whatever the fourth part of the
            // running version is.
            var result = handOver(handoffPath, sha256, current.ToString(3));

            // The new launcher should restart this process here. Anything but a start is the
            // failure case: nothing was committed, so clean up what was staged and stop.
            if (result != HandOverResult.Started)
            {
                // Removes what was staged for this attempt, so a retry starts from nothing.
                ForgetStaged();
                log.Error(
                    result == HandOverResult.Blocked
                        ? "Windows' application control (Smart App Control) refused to start the downloaded launcher; nothing was replaced."
                        : "The downloaded launcher would not start; nothing was replaced.");
                Status = result == HandOverResult.Blocked
                    ? "Windows (Smart App Control) a bloqué la nouvelle version : rien n'a été remplacé. Télécharge-la sur lanceur.example/telecharger"
                    : "La nouvelle version n'a pas démarré : rien n'a été remplacé.";
            }
        }
        catch (ModVerificationException exception)
        {
            // The download did not match what the feed announced: the release did not finish
            // uploading, or the file was altered on the way.
            log.Error("Update download refused", exception);
            Status = "La nouvelle version reçue ne correspond pas à l'empreinte annoncée. Rien n'a été installé.";
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or UnauthorizedAccessException)
        {
            log.Error("Update failed", exception);
            Status = Messages.UpdateFailed(exception.Message);
        }
        finally
        {
            // Reset on every path, including a hand-over that returned Started, so the commands
            // never stay disabled.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Why the feed cannot be installed, or null if it can. The pack to download is not only
    /// what the new launcher needs, but what decides which of the two installers applies the
    /// update: a folder release published without a pack for it would otherwise be installed
    /// as a single file, with a folder's bundled services left on the old version.
    /// </summary>
    private static string? CannotInstall(UpdateFeed feed, LauncherInstall install)
    {
        if (!install.IsFolder)
        {
            // A single-file update writes the new executable beside the current one.
            return UpdateInstaller.CanWriteBeside(install.ExePath)
                ? null
                : "Le lanceur est dans un dossier protégé en écriture. Déplace-le (par exemple dans Documents) pour recevoir les mises à jour.";
        }

        var folder = FolderUpdateInstaller.InstallFolderOf(install.ExePath);

        // Folder installs need a pack; installing without one would strand the member under
        // new files and an old service.
        if (feed.Zip is null)
        {
            return "Cette version n'est pas publiée en dossier. Télécharge-la sur lanceur.example/telecharger";
        }

        // Checked before writability, so a refused folder reports its own reason instead of a
        // generic one.
        if (FolderUpdateInstaller.RefusalReason(folder) is { } refusal)
        {
            return Messages.UpdateFolderRefused(refusal);
        }

        // Writability is checked on the folder, not on the executable, because a folder update
        // stages beside the whole folder.
        return UpdateInstaller.CanWriteBeside(folder)
            ? null
            : "Le lanceur est dans un dossier protégé en écriture. Déplace-le (par exemple dans Documents) pour recevoir les mises à jour.";
    }

    private Task<string> DownloadExeAsync(UpdateFeed feed, string exe, IProgress<DownloadProgress> progress)
    {
        log.Info($"Downloading launcher {feed.Version} from {feed.Url}");
        return installer.DownloadAsync(feed, exe, progress, CancellationToken.None);
    }

    private Task<string> DownloadFolderAsync(UpdateFeed feed, string exe, IProgress<DownloadProgress> progress)
    {
        log.Info($"Downloading launcher {feed.Version} as a folder from {feed.Zip!.Url}");
        return folderInstaller.DownloadAsync(feed, exe, progress, CancellationToken.None);
    }

    private void ForgetStaged()
    {
        if (install is null)
        {
            return;
        }

        if (install.IsFolder)
        {
            // The folder cleanup keeps the rollback, while the single-file one does not; the two
            // installers read that flag on their own terms.
            FolderUpdateInstaller.CleanUp(FolderUpdateInstaller.InstallFolderOf(install.ExePath), keepRollback: true);
        }
        else
        {
            UpdateInstaller.CleanUp(install.ExePath, keepRollback: false);
        }
    }

    /// <summary>
    /// After a handoff the old copy stays on disk as proof; once the new launcher has been
    /// running for a while, that proof is no longer needed and the copy is deleted. A copy
    /// that is not running an update has nothing staged to confirm, so it only removes what is
    /// really left over.
    /// </summary>
    /// <param name="afterUpdate">True when the running copy was installed by an update.</param>
    public void MarkStartedHealthy(bool afterUpdate)
    {
        // Set first so every later sweep passes keepRollback false.
        _isHealthy = true;

        // A build has nothing staged and nothing installed, so has nothing to mark or sweep.
        if (exePath is null)
        {
            return;
        }

        if (!afterUpdate)
        {
            SweepLeftovers();
            return;
        }

        try
        {
            // The marker is keyed to this process id; failing to write it only costs the early
            // wake-up of the wait below.
            UpdateInstaller.MarkHealthy(exePath, Environment.ProcessId);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            log.Error("Could not write the started marker", exception);
        }

        // Not awaited: startup goes on while the sweep waits for the previous launcher to exit.
        _ = SweepOnceTheUpdateHasLeftAsync();
    }

    /// <summary>
    /// The files routinely cannot be deleted at start-up — the previous launcher still holds
    /// its own executable for seconds — so the sweep turns into a short wait for them rather
    /// than an attempt that gives up.
    /// </summary>
    private async Task SweepOnceTheUpdateHasLeftAsync()
    {
        var marker = exePath + ".healthy";
        var waited = 0;

        // Waits at most 80 × 250 ms, about 20 seconds, for the marker to disappear, then sweeps
        // regardless.
        while (waited < 80 && File.Exists(marker))
        {
            await Task.Delay(250);
            waited++;
        }

        // A short grace period after the marker disappears, since the old process may still hold
        // its files for a moment.
        await Task.Delay(500);
        SweepLeftovers();

        // A folder install's staged folder is only sweepable once its session has gone.
        if (install is { IsFolder: true })
        {
            var staged = FolderUpdateInstaller.StagedFolder(FolderUpdateInstaller.InstallFolderOf(install.ExePath));
            waited = 0;

            // Retries up to 30 times at 500 ms, about 15 seconds, until the staged folder has
            // gone.
            while (waited < 30 && Directory.Exists(staged))
            {
                await Task.Delay(500);
                SweepLeftovers();
                waited++;
            }
        }
    }

    private void SweepLeftovers()
    {
        // Never sweeps during a download, which would delete the files being staged.
        if (install is null || IsBusy)
        {
            return;
        }

        var removed = install.IsFolder
            ? FolderUpdateInstaller.CleanUp(FolderUpdateInstaller.InstallFolderOf(install.ExePath), keepRollback: !_isHealthy)
            : UpdateInstaller.CleanUp(install.ExePath, keepRollback: !_isHealthy);

        foreach (var path in removed)
        {
            log.Info("Update leftover deleted: " + Path.GetFileName(path));
        }
    }

    /// <summary>
    /// Records the urgency and tells the view when it is crossed, so the title bar is
    /// unlocked exactly when a required update becomes postponable.
    /// </summary>
    private void SetKind(UpdateKind kind)
    {
        var wasRequired = IsRequired;
        _kind = kind;
        Raise(nameof(IsRequired));
        Raise(nameof(CanPostpone));

        if (wasRequired != IsRequired)
        {
            // Raised only when the required state actually flips, not on every check.
            RequirementChanged?.Invoke();
        }
    }

    private void Report(Exception exception)
    {
        log.Error("Unexpected update error", exception);
        // Shows the error in the same place as handled failures, so the member sees why nothing
        // happened.
        Status = Messages.UpdateFailed(exception.Message);
    }
}
