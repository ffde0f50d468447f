/*
 * Part of the main view model that takes the player from the play button to a running game, and
 * handles the repair actions the checks offer. Before a launch, PlayAsync collects status notes
 * from pending profile changes, convoy alignment and ranking warnings. It then opens the game
 * through Steam and keeps the departure screen up until one of three things happens: the minimum
 * time has passed and the game window shows, a time limit is hit, or EndDeparture cancels the
 * wait. The convoy and mod helpers change profile files or the mod folder, then rerun the checks
 * so the tiles show the new state. The rest saves settings, signs out, copies text to the
 * clipboard and raises property changes so bindings and command states refresh.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Input;
using EvsaNex.App.Art;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Steam;
using Microsoft.Win32;

namespace EvsaNex.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    private static readonly TimeSpan WorkshopWatchInterval = TimeSpan.FromSeconds(3);
    /// <summary>
    /// These two values bound the departure screen. It stays up at least DepartureMinimum even if
    /// the game window appears sooner, and it stops waiting for the window at DepartureMaximum.
    /// PlayAsync stretches both by the police scene's length when that scene plays.
    /// </summary>
    private static readonly TimeSpan DepartureMinimum = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan DepartureMaximum = TimeSpan.FromSeconds(45);

    private static readonly TimeSpan SignInTimeout = SteamSignIn.DefaultTimeout;

    private static readonly TimeSpan CommunityContentTimeout = TimeSpan.FromSeconds(15);

    public event EventHandler? AttentionRequested;

    public string? SignInLinkNote
    {
        get => _signInLinkNote;
        private set => this.Set(ref _signInLinkNote, value);
    }

    public string? SignInDiagnostic
    {
        get => _signInDiagnostic;
        private set => this.Set(ref _signInDiagnostic, value);
    }

    /// <summary>
    /// Copies the link set by ShowSignInLink. The command stays disabled until a link exists, and a
    /// false result from CopyText is reported as a busy clipboard.
    /// </summary>
    public ICommand CopySignInLinkCommand => field ??= new RelayCommand(
        () => StatusText = _signInLink is { } link && _services.Shell.CopyText(link.AbsoluteUri)
            ? "Lien de connexion copié : colle-le dans ton navigateur."
            : "Le presse-papiers est occupé. Réessaie.",
        () => _signInLink is not null);

    public ICommand CopySignInDiagnosticCommand => field ??= new RelayCommand(
        () => StatusText = SignInDiagnostic is { } diagnostic && _services.Shell.CopyText(diagnostic)
            ? "Diagnostic copié : colle-le dans ton message à l'équipe pour qu'on t'aide."
            : "Le presse-papiers est occupé. Réessaie.",
        () => SignInDiagnostic is not null);

    private bool CanSignOut() => IsSignedIn;

    private void SignInAgain() => SignInCommand.Execute(null);

    /// <summary>Opens a page with the usual logging of a failure.</summary>
    private void OpenTarget(string target) => OpenLink(target);

    private bool IsGameRunningQuick() => _services.Processes.IsRunningQuick("amtrucks");

    /// <summary>Puts back the convoy settings the launcher changed in a profile.</summary>
    private async Task RestoreConvoyAsync(
        CheckItemViewModel check,
        FixAction.RestoreConvoySettings fix)
    {
        // Without the documents folder no config file can be found, so the missing config.cfg note
        // is shown and nothing is changed.
        var documents = _environment?.AtsDocumentsPath;
        if (documents is null)
        {
            check.Note = "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie.";
            return;
        }

        DrivingConfigFiles files;
        List<string> cvars;
        try
        {
            // The file lookup, the cvar list and the restore all sit inside the try, so an
            // IOException or UnauthorizedAccessException from any of them becomes a note on the
            // check.
            files = DrivingConfigFiles.For(fix.ProfileConfig, documents);
            cvars = ConvoySettings.Select(setting => setting.Cvar).ToList();

            // Runs on a worker thread so the file work does not block the UI. The same result
            // feeds both the log line and the status message.
            var restored = await Task.Run(() => _profileChanges.Convoy.Restore(files, cvars));
            _services.Log.Info($"Convoy settings restored for {fix.ProfileConfig}: {restored.LogText}");

            // Their copies are gone from the files, the record must follow or a later departure
            // would write them in again.
            AlignConvoyAtDeparture = false;
            // The bound property and the saved settings are both switched off, so the checkbox and
            // the stored value agree.
            SaveJournalSettings(_settings with { AlignConvoyAtDeparture = false });
            StatusText = Messages.ConvoySyncRestored(restored);
        }
        catch (GameRunningException)
        {
            // A running game is reported only on the check and is not logged.
            check.Note = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie.";
            return;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("Convoy settings restore failed", exception);
            // FileNotFoundException derives from IOException, so it lands here and gets the
            // launch-the-game-first note. Other errors show their own message.
            check.Note = exception is FileNotFoundException
                ? "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie."
                : exception.Message;
            return;
        }

        // Reached only after a successful restore. Every failure path returns earlier and leaves
        // the tiles as they were.
        await RunChecksAsync();
    }

    /// <summary>Aligns the last played profile on the convoy's settings, when the player asked for it.</summary>
    private string? AlignConvoyBeforeDeparture()
    {
        // Nothing happens unless the option is on, the convoy defines settings, and both the
        // documents path and the last played profile are known. Null means no note is added to the
        // status line.
        if (!_settings.AlignConvoyAtDeparture || ConvoySettings.Count == 0
            || _environment is not { AtsDocumentsPath: { } documents, LastPlayedProfile: { } profile })
        {
            return null;
        }

        try
        {
            var files = DrivingConfigFiles.For(profile, documents);
            var mismatches = ConvoySync.Mismatches(ConvoySettings, files);
            // Align runs only when at least one setting differs, and a false result from it also
            // gives no note. For example, two aligned mismatches produce the departure message
            // built for a count of 2.
            if (mismatches.Count == 0 || !_profileChanges.Convoy.Align(ConvoySettings, files))
            {
                return null;
            }

            _services.Log.Info($"Convoy settings aligned at departure for {files.ProfileConfig}: [{ConvoyLogText(mismatches.Select(mismatch => mismatch.Setting))}].");
            return Messages.ConvoySyncDepartureApplied(mismatches.Count);
        }
        catch (GameRunningException)
        {
            // Unlike RestoreConvoyAsync, a running game is not shown to the player here: the
            // departure goes on without alignment.
            _services.Log.Info("Convoy settings not aligned at departure: the game is already running.");
            return null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only file errors produce a note. The caller just appends it, so the launch continues
            // either way.
            _services.Log.Error("Convoy settings not aligned at departure", exception);
            return "Tes réglages du dorlavan n'ont pas pu être alignés avant le départ : le jeu part avec tes réglages actuels.";
        }
    }

    /// <summary>Sets the convoy's fine settings on again in the given profiles once the game is over.</summary>
    private async Task TurnFinesBackOnAsync(IReadOnlyList<string> profiles)
    {
        // Only the convoy settings that GameFines.SyncOf picks are aligned again. Nothing happens
        // if it picks none, if the option is off, or if the documents path is unknown.
        var fines = GameFines.SyncOf(ConvoySettings);
        if (!_settings.AlignConvoyAtDeparture || fines.Count == 0
            || _environment is not { AtsDocumentsPath: { } documents } environment)
        {
            return;
        }

        var turned = 0;
        foreach (var folder in profiles)
        {
            // Profiles are matched by folder name, ignoring case. A folder with no matching
            // profile is skipped silently.
            var profile = environment.Profiles.FirstOrDefault(
                candidate => string.Equals(candidate.FolderName, folder, StringComparison.OrdinalIgnoreCase));
            if (profile is null) continue;

            try
            {
                var files = DrivingConfigFiles.For(profile, documents);
                if (await Task.Run(() => _profileChanges.Convoy.Align(fines, files)))
                {
                    turned++;
                }
            }
            catch (GameRunningException)
            {
                _services.Log.Info("Game fines not set on again after the game: it is running again.");
                // A game running again ends the whole loop, so the profiles later in the list are
                // not tried.
                return;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Other file errors skip only this profile, and the loop moves on to the next one.
                _services.Log.Error("Game fines not set on again after the game", exception);
            }
        }

        // The checks rerun only when at least one profile really changed. For example, three
        // profiles with one aligned logs "1 profile(s)" and reruns the checks.
        if (turned > 0)
        {
            _services.Log.Info($"Game fines set on again after the game in {turned} profile(s).");
            await RunChecksAsync();
        }
    }

    /// <summary>The rankings' warnings for the last played profile, joined into one sentence, or null.</summary>
    private string? RankingWarningsAtDeparture()
    {
        var ranking = Community.Ranking;
        // Returns null when rankings are off or absent, or when the profile cannot be located.
        if (ranking is not { Enabled: true }
            || _environment is not { AtsDocumentsPath: { } documents, LastPlayedProfile: { } profile })
        {
            return null;
        }

        try
        {
            // The ranking, the profile's driving fingerprint and the logbook's shifter type, which
            // may be null, together produce the warning list.
            var warnings = RankingAdvice.LaunchWarnings(
                ranking,
                DrivingFingerprint.Read(DrivingConfigFiles.For(profile, documents)),
                Journal.LogbookState.Shifter?.Type);
            if (warnings.Count > 0)
            {
                _services.Log.Info($"Rankings warnings at departure: {warnings.Count}.");
            }

            // Warnings are joined with spaces into one sentence. An empty list gives null, so
            // PlayAsync adds nothing.
            return warnings.Count == 0 ? null : string.Join(" ", warnings);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Runs one mod download for a check tile. Progress updates the tile, EndWork runs on every
    /// exit, and the checks rerun only on success; on failure the reason stays as the tile's note.
    /// </summary>
    private async Task DownloadModAsync(CheckItemViewModel check, FixAction.DownloadMod fix)
    {
        // The token from BeginWork lets the tile cancel the download. A cancellation comes back
        // from InstallModAsync as a message, not as an exception.
        var cancellation = check.BeginWork();
        // Progress<T> posts each report to the context it was created on, so the tile's properties
        // are set on the thread that created it.
        var progress = new Progress<ModInstallProgress>(value =>
        {
            check.Progress = value.Fraction;
            check.ProgressText = Messages.ModInstallLine(value);
        });

        string? error;
        try
        {
            error = await InstallModAsync(fix.Mod, fix.ModFolder, progress, cancellation);
        }
        finally
        {
            check.EndWork();
        }

        if (error is not null)
        {
            check.Note = error;
            return;
        }

        await RunChecksAsync();
    }

    /// <summary>
    /// Installs one direct-download mod into the mod folder; a mod reserved to members asks the
    /// access card for its grant first. The reason to show when it did not go in, or null once it
    /// is installed and verified.
    /// </summary>
    private async Task<string?> InstallModAsync(
        ModEntry mod, string modFolder, IProgress<ModInstallProgress> progress, CancellationToken cancellation)
    {
        // The manifest is read once into a local, so the access test and the deltas below use the
        // same instance across the awaits.
        var manifest = _manifest;
        AuthenticationHeaderValue? grant = null;
        // Without a manifest there is no API URL to test against, so no grant is requested and the
        // download goes ahead without one.
        if (manifest is not null && ModAccess.IsMembersOnly(mod, manifest.ApiUrl))
        {
            var (granted, refusal) = await Access.GrantForAsync(mod, cancellation);
            if (granted is null)
            {
                // A refused grant ends the install before the audio or any file is touched, and
                // the refusal text becomes the reason.
                return refusal;
            }

            grant = granted;
        }

        // The music falls silent while a mod installs (MusicRules).
        _isInstallingMod = true;
        Audio.SetInstalling(true);
        try
        {
            // Grant covers the mod itself, and Access.GrantForFileAsync is passed as a callback
            // the installer can use. Deltas default to an empty list when the manifest gives none
            // or is absent.
            await _services.Mods.InstallAsync(mod, modFolder, progress, new ModInstallOptions
            {
                Grant = grant,
                Grants = Access.GrantForFileAsync,
                Deltas = manifest?.DeltasFor(mod) ?? [],
                PatchFolder = _services.Paths.PatchesFolder,
                Log = _services.Log.Info,
            }, cancellation);
            _services.Log.Info($"{mod.FileName} {mod.Version}: installed and verified.");
            return null;
        }
        catch (OperationCanceledException)
        {
            // Each expected failure becomes a reason string. Only cancellation and a running game
            // skip the log.
            return Messages.ModDownloadCancelled;
        }
        catch (GameRunningException)
        {
            return Messages.GameRunning;
        }
        catch (ModAccessDeniedException denied)
        {
            _services.Log.Error($"{mod.FileName}: download refused ({denied.Code})", denied);
            // The reason text comes from the access card, which is awaited with the exception's
            // code.
            return await Access.DownloadRefusedAsync(mod, denied.Code);
        }
        catch (ModVerificationException failed)
        {
            _services.Log.Error($"{mod.FileName}: not the announced file ({failed.Failure})", failed);
            return Messages.ModHashFailed(mod);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or UnauthorizedAccessException)
        {
            _services.Log.Error($"Installing {mod.FileName} failed", exception);
            // Exception types not caught here propagate to the caller once the finally block has
            // run.
            return exception.Message;
        }
        finally
        {
            // The finally block resets the flag and the music on every exit, including the returns
            // in the catch blocks.
            _isInstallingMod = false;
            Audio.SetInstalling(false);
        }
    }

    /// <summary>
    /// Writes the driving choices made while the game was open into their profiles, just before
    /// it starts. What the status line should add, or null when nothing was waiting.
    /// </summary>
    private string? ApplyPendingProfileChanges()
    {
        // With nothing pending, nothing is applied and the settings are not saved.
        if (_settings.PendingProfileChanges.Count == 0)
        {
            return null;
        }

        // ApplyPending gets a null documents path when the environment is unknown. The settings it
        // returns are saved whatever the outcome.
        var departure = _profileChanges.ApplyPending(_settings, _environment?.AtsDocumentsPath);
        SaveJournalSettings(departure.Settings);
        var notes = new List<string>();
        foreach (var applied in departure.Applied)
        {
            // One applied change can add two notes: one for its preset, and one if it carried
            // options.
            if (applied.Preset is { } preset)
            {
                notes.Add(Messages.DrivingDepartureApplied(preset));
            }

            if (applied.Options().Count > 0)
            {
                notes.Add(Messages.DrivingOptionsDepartureApplied);
            }
        }

        foreach (var failure in departure.Failures)
        {
            // Each failure is logged on its own line, but together they add only one note.
            _services.Log.Error($"Pending change for {failure.Change.ProfileConfig} not applied: {failure.Reason}");
        }

        if (departure.Failures.Count > 0)
        {
            notes.Add(Messages.DepartureChangesFailed);
        }

        if (departure.Overridden.Count > 0)
        {
            notes.Add(Messages.DepartureChangesOverridden);
        }

        _services.Log.Info($"Pending profile changes at departure: {departure.Applied.Count} applied, "
            + $"{departure.Failures.Count} failed, {departure.Overridden.Count} overridden.");
        // Distinct drops repeated notes. For example, two changes that both carried options and no
        // preset give the options note once.
        return notes.Count == 0 ? null : string.Join(" ", notes.Distinct());
    }

    /// <summary>Stops waiting for the game: the departure screen goes away at once.</summary>
    private void EndDeparture() => _departure?.Cancel();

    /// <summary>
    /// Closes the panel on top, one per call. The questions wait for an answer and are not closed
    /// here.
    /// </summary>
    private void CloseTopOverlay()
    {
        // The order sets the priority: About, then Settings, the mod sheet, the checks, and the
        // mod-order help.
        if (IsAboutOpen)
        {
            IsAboutOpen = false;
        }
        else if (IsSettingsOpen)
        {
            IsSettingsOpen = false;
        }
        else if (IsModSheetOpen)
        {
            IsModSheetOpen = false;
        }
        else if (IsChecksOpen)
        {
            IsChecksOpen = false;
        }
        else if (ModOrder.IsHelpOpen)
        {
            ModOrder.IsHelpOpen = false;
        }
    }

    private async Task PlayAsync()
    {
        // The selected server is read once. With no server selected, the search id and the hint
        // are null.
        var server = SelectedServer;
        DepartureSearchId = server?.SearchId;
        // For a password-protected server, the hint shows the password when it is known. Otherwise
        // a signed-out player is asked to sign in, and a signed-in player gets no hint. A server
        // without a password uses its own PasswordHint.
        DeparturePasswordHint = server is { HasPassword: true }
            ? server.PasswordText is { } password
                ? Messages.PasswordFromServer(password)
                : IsSignedIn ? null : "Connecte-toi avec Steam pour voir le mot de passe."
            : server?.PasswordHint;
        var searchId = server?.SearchId;
        // DepartureIdCopied records whether the clipboard accepted the search id. It is false when
        // no server is selected.
        DepartureIdCopied = searchId is not null && _services.Shell.CopyText(searchId);

        // The no-launch option writes nothing to the profiles. Ranking warnings are still
        // collected, and the departure screen still runs for a short fixed time.
        var simulated = _services.Options.NoLaunch;
        var notes = simulated ? null : ApplyPendingProfileChanges();
        if (!simulated)
        {
            var convoy = AlignConvoyBeforeDeparture();
            if (convoy is not null)
            {
                // Notes are joined in this order: pending changes, convoy, then rankings,
                // separated by single spaces.
                notes = notes is null ? convoy : notes + " " + convoy;
            }
        }

        var rankings = RankingWarningsAtDeparture();
        if (rankings is not null)
        {
            notes = notes is null ? rankings : notes + " " + rankings;
        }

        // The short-circuit keeps OpenLink from being called in a simulated run. A failed open
        // logs and sets its own status, which the lines below replace.
        var launched = !simulated && OpenLink(AtsConstants.RunGameUri);
        if (launched)
        {
            Graphics.RecordDeparture(_environment?.ConfigPath);
            Guide.Departed();
        }

        _services.Log.Info($"Play (blocking: {BlockingCount}, override: {OverrideChecks}, simulated: {simulated}, launched: {launched}, id copied: {DepartureIdCopied}).");
        StatusText = simulated
            ? "Essai : le jeu n'a pas été lancé (--no-launch)."
            : launched
                ? "Steam démarre American Truck Simulator…"
                : "Impossible d'appeler Steam. Steam est-il installé?";
        if (notes is not null)
        {
            StatusText = StatusText + " " + notes;
        }

        // A failed real launch stops here, so the departure screen shows only for a launch that
        // started or a simulated one.
        if (!launched && !simulated) return;

        // The source is stored in _departure so EndDeparture can cancel the wait, and the using
        // disposes it when the method ends.
        using var departure = _departure = new CancellationTokenSource();
        MinimiseAfterDeparture = false;
        IsDeparting = true;
        var clock = Stopwatch.StartNew();
        try
        {
            // When the journal is suspended and motion is allowed, the police scene's duration is
            // added to the minimum and, through the difference, to the limit. For example, with a
            // 10 s scene the minimum is 16 s and the limit 55 s. A simulated run gets the minimum
            // plus 2 s.
            var minimum = DepartureMinimum + (Journal.IsSuspended && IsMotionAllowed ? PoliceScene.Duration : TimeSpan.Zero);
            var limit = simulated
                ? minimum + TimeSpan.FromSeconds(2)
                : DepartureMaximum + (minimum - DepartureMinimum);
            // The loop always stops at the limit. Before that, a real launch waits until the
            // minimum has passed and the game window is open, while a simulated run waits out the
            // whole limit.
            while (clock.Elapsed < limit
                   && (!launched || clock.Elapsed < minimum || !_services.Shell.IsGameWindowOpen()))
            {
                // Polls every 400 ms. Cancelling the token ends the delay with
                // OperationCanceledException, which is caught below.
                await Task.Delay(TimeSpan.FromMilliseconds(400), departure.Token);
            }

            // Set only when the loop ends normally, and only for a real launch. A cancelled wait
            // leaves it false.
            MinimiseAfterDeparture = launched;
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Clearing _departure makes a later EndDeparture do nothing. The requery lets command
            // states update once the screen closes.
            _departure = null;
            IsDeparting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private void SubscribeToCollection()
    {
        // On failure OpenLink has already logged and set the status, so only success writes a hint
        // here.
        if (OpenLink(AtsConstants.WorkshopPageUri(ActiveModSet.WorkshopCollectionId)))
        {
            StatusText = "Steam ouvre la collection : clique sur « S'abonner à tout ». Les tuiles passent au vert toutes seules.";
        }
    }

    private void OpenWorkshopPage(string workshopId)
    {
        if (OpenLink(AtsConstants.WorkshopPageUri(workshopId)))
        {
            StatusText = "Steam ouvre la page du mod : clique sur « S'abonner ». La tuile passe au vert toute seule.";
        }
    }

    private void ShowSignInLink(SignInProgress progress)
    {
        // A progress report that arrives after sign-in has ended is ignored, so the link and its
        // note are not shown again.
        if (!IsSigningIn) return;

        _signInLink = progress.LoginUrl;
        SignInLinkNote = progress.BrowserOpened
            ? "Le navigateur ne s'est pas ouvert sur la page de Steam? Copie le lien et colle-le dans ton navigateur."
            : "Ton navigateur ne s'est pas ouvert : copie le lien et colle-le dans ton navigateur.";
        // The requery enables the copy-link command now that _signInLink is set.
        CommandManager.InvalidateRequerySuggested();
    }

    private void SignOut()
    {
        // Clears the identity in the community, the settings, the journal, access and rewards, and
        // wipes each server's password. RaiseAccount then refreshes the bindings and each server.
        Community.SetIdentity(null);
        _settings = _settings with { VerifiedSteamId = null, SignedInPersona = string.Empty };
        _services.Settings.Save(_settings);
        Avatar = null;
        SignInError = null;
        StatusText = "Déconnecté. Le lanceur ne montre plus aucun compte.";
        foreach (var server in Servers)
        {
            server.ServerPassword = null;
        }

        Journal.SetIdentity(null, string.Empty);
        Access.Reset();
        Rewards.Reset();
        RaiseAccount();
    }

    private async Task SaveSettingsAsync()
    {
        // Every setting bound in the panel is copied into a new settings record, with the manifest
        // location trimmed.
        _settings = _settings with
        {
            ManifestLocation = ManifestLocationInput.Trim(),
            AutoRefreshServers = AutoRefresh,
            SkipIntro = SkipIntro,
            ReduceMotion = ReduceMotion,
            SeasonalTheme = SeasonalTheme,
            AlignConvoyAtDeparture = AlignConvoyAtDeparture,
            FullScreenDeparture = FullScreenDeparture,
            DeclinedMods = DeclinedModsAfterSave(),
        };
        _services.Settings.Save(_settings);
        RefreshSeason();
        IsSettingsOpen = false;
        Raise(nameof(IsMotionAllowed));
        // The reload runs after the save, so it uses the new manifest location. The saved message
        // shows only when the reload left no manifest error.
        await LoadAsync();
        if (ManifestError is null)
        {
            StatusText = "Paramètres enregistrés.";
        }
    }

    private void BrowseManifest()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "Manifeste (*.json)|*.json|Tous les fichiers (*.*)|*.*",
            CheckFileExists = true,
        };
        // ShowDialog returns a nullable bool, so only an explicit true takes the file name;
        // cancelling leaves the input unchanged.
        if (dialog.ShowDialog() == true)
        {
            ManifestLocationInput = dialog.FileName;
        }
    }

    private void CopySearchId(string searchId)
    {
        StatusText = _services.Shell.CopyText(searchId)
            ? "Identifiant de recherche copié."
            : "Le presse-papiers est occupé. Réessaie.";
    }

    private void CopyPassword(string password)
    {
        // The sign-in check comes first, so a signed-out player copies nothing and sees the
        // busy-clipboard message.
        StatusText = IsSignedIn && _services.Shell.CopyText(password)
            ? "Mot de passe copié."
            : "Le presse-papiers est occupé. Réessaie.";
    }

    private bool OpenLink(string target)
    {
        // Returns the shell's result so callers can add their own status on success. A failure is
        // logged with no exception attached.
        var opened = _services.Shell.Open(target);
        if (!opened)
        {
            _services.Log.Error($"Could not open '{target}'.", null);
            StatusText = "Impossible d'ouvrir ce lien.";
        }

        return opened;
    }

    /// <summary>
    /// The refresh timer's work: how the last game ended, then the servers. A failure is reported
    /// on the status line rather than thrown from the timer.
    /// </summary>
    private async Task SafeRefreshAsync()
    {
        try
        {
            // Troubleshoot files are read only when the documents path is known. The server
            // refresh runs either way.
            if (_environment?.AtsDocumentsPath is { } documents)
            {
                LookAtTroubleshoot(documents);
            }

            await RefreshServersAsync();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            Report(exception);
        }
    }

    private void AgeServers()
    {
        var interval = _settings.ServerPollInterval;
        var changed = false;
        foreach (var server in Servers)
        {
            // The |= operator does not short-circuit, so every server is ticked. The online totals
            // are raised only if at least one server changed.
            changed |= server.Tick(DateTimeOffset.Now, interval);
        }

        if (changed)
        {
            Raise(nameof(OnlineTotal));
            Raise(nameof(OnlineTotalText));
            Raise(nameof(HasOnlineServer));
        }

        // EventChip is compared with the last value raised, so the event properties are raised
        // only when it changes.
        if (EventChip != _eventChipShown)
        {
            RaiseEvent();
        }
    }

    private void RaiseEvent()
    {
        // The value is stored first, so AgeServers compares against what was just raised.
        _eventChipShown = EventChip;
        Raise(nameof(HasEvent));
        Raise(nameof(EventKicker));
        Raise(nameof(EventTitle));
        Raise(nameof(EventWhen));
        Raise(nameof(EventCountdown));
        Raise(nameof(EventChip));
        Raise(nameof(EventDescription));
        Raise(nameof(EventServer));
    }

    private void ApplyTimers()
    {
        if (_refreshTimer.Interval != _settings.ServerPollInterval)
        {
            _refreshTimer.Interval = _settings.ServerPollInterval;
        }

        // Refreshing and polling run while the window is visible or the overlay is watching. The
        // workshop timer also needs workshop items, and the window itself visible.
        var watched = _isWindowVisible || _isOverlayWatching;
        _refreshTimer.IsEnabled = AutoRefresh && watched;
        Community.SetPolling(AutoRefresh && watched);
        _workshopTimer.IsEnabled = HasWorkshopItems && _isWindowVisible;
    }

    private void RaiseLists()
    {
        Raise(nameof(HasWorkshopItems));
        Raise(nameof(HasCollection));
        Raise(nameof(HasCreators));
        Raise(nameof(HasWebsite));
        Raise(nameof(WebsiteName));
        Raise(nameof(HasDiscord));
        Raise(nameof(DiscordText));
        Raise(nameof(DiscordAddress));
        Raise(nameof(ContactHint));
        Raise(nameof(CanSignUpAsStreamer));
        Raise(nameof(HasNews));
        Raise(nameof(HasNoServer));
        Raise(nameof(WorkshopSummary));
        // Ends with RaiseEvent and ApplyTimers so the event chip and the timers follow the new
        // lists.
        RaiseEvent();
        ApplyTimers();
        CommandManager.InvalidateRequerySuggested();
    }

    private void RaiseAccount()
    {
        Raise(nameof(SignedInId));
        Raise(nameof(IsSignedIn));
        Raise(nameof(ShowSignInButton));
        Raise(nameof(SignedInName));
        Raise(nameof(SignedInInitial));
        Raise(nameof(AccountHint));
        Raise(nameof(GameAccountWarning));
        Raise(nameof(DepartureWelcome));
        Raise(nameof(WorkshopSummary));
        // Each server is refreshed as well, so it picks up the account change.
        foreach (var server in Servers)
        {
            server.Refresh();
        }

        CommandManager.InvalidateRequerySuggested();
    }

    private void RaisePlayState()
    {
        Raise(nameof(BlockingCount));
        Raise(nameof(IsBlocked));
        Raise(nameof(CanPlay));
        Raise(nameof(IsReady));
        Raise(nameof(PlayHint));
        CommandManager.InvalidateRequerySuggested();
    }

    private void Report(Exception exception)
    {
        _services.Log.Error("Unexpected error", exception);
        // The full exception goes to the log, while the status line shows only its message.
        StatusText = exception.Message;
    }
}
