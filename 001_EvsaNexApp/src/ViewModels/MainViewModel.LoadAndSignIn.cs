using System.IO;
using System.Net.Http;
using System.Windows;
using EvsaNex.App.Mvvm;
using EvsaNex.App;
using EvsaNex.Core;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Saves;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Workshop;
using SysPath = System.IO.Path;

namespace EvsaNex.App.ViewModels;


/// <summary>
/// Main window view-model: player name, manifest status, checks, mods, servers, game launch.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    async Task LoadAsync()
    {
        _manifest = null;
        // Everything from the previous load is dropped first, so a failed load never leaves the
        // old community's news, servers or creators on screen next to the new error.
        Checks.Clear(); Servers.Clear(); News.Clear(); Creators.Clear(); _streamerCards.Clear(); _lastContent = null; WebsitePages.Clear();
        WorkshopItems.Clear();
        ManifestError = null;
        ManifestNotice = null;
        StatusText = "Chargement du manifeste…";
        RaiseLists();
        RaisePlayState();

        _manifestLocation = ResolveManifestLocation();
        string? manifestUrl = _manifestLocation;
        try
        {
            if (manifestUrl is null)
            {
                throw new ManifestException(["Aucun manifeste n'est configuré. Ouvre les Paramètres et indique l'adresse fournie par ta communauté."]);
            }
            // Fall back to the last copy we proved genuine when this one can't be had right now - and say which.
            LoadedManifest loaded = await _services.ManifestLoader.LoadWithCacheAsync(manifestUrl, CancellationToken.None);
            _manifest = loaded.Manifest;
            ShowDefaultOnMod();
            foreach (string ignored in _manifest.IgnoredDeltas)
            {
                _services.Log.Info($"Manifest: {ignored}");
            }
            ManifestNotice = loaded.Origin switch
            {
                ManifestOrigin.KeptOffline => "Hors ligne : le lanceur affiche le dernier contenu connu de la communauté.",
                ManifestOrigin.KeptOverInvalid => "Le contenu publié par la communauté a été refusé (signature ou format) : le lanceur garde le dernier contenu valide.",
                ManifestOrigin.KeptOverOlder => "Le contenu reçu est plus ancien que celui déjà connu : le lanceur garde le plus récent.",
                // A builder runs on its own manifest, and they can edit one and relaunch without looking
                // back - so say so at the top of the main window, which is the only place anyone looks.
                _ when loaded.IsLocalFile && !_services.Options.IsAutomatedRun => Messages.ManifestLocalFile(manifestUrl, loaded.IsSigned),
                _ => null,
            };
            // Only a fallback copy has a reason worth logging; a fresh load has none.
            if (loaded.Origin is not ManifestOrigin.Fresh)
            {
                _services.Log.Info($"Manifest from the kept copy ({loaded.Origin}): {loaded.Reason}");
            }
        }
        catch (ManifestException ex)
        {
            _services.Log.Error($"Manifest '{manifestUrl}' rejected: {string.Join(" | ", ex.Errors)}");
            Community.Attach(null); // the last good community must not keep its Dorlavan mode with no manifest loaded
            ManifestError = manifestUrl is null
                ? "Aucun manifeste n'est configuré. Ouvre les Paramètres et indique l'adresse fournie par ta communauté."
                : Messages.ManifestFailed(ex.Message);
            CommunityName = Branding.Name;
            StatusText = string.Empty;
            // Even without a manifest, show what we detected so the player can tell us what is off.
            var environment = await Task.Run(_services.Detector.Detect);
            ShowDetection(environment);
            return;
        }

        // The catch above always returns, so _manifest is set from here on.
        CommunityManifest manifest = _manifest;
        Community.Attach(manifest);
        ApplyTimers();
        Audio.SetManifest(manifest, _manifestLocation);
        _services.Log.Info($"Manifest loaded from '{manifestUrl}': {manifest.Servers.Count} server(s), {manifest.Mods.Count} mod(s), {manifest.Creators.Count} creator(s).");
        CommunityName = manifest.CommunityName;
        StatusText = string.Empty;

        foreach (var item in manifest.News)
        {
            News.Add(item);
        }
        OfferNewsPopup(manifest);

        TryOfferTutorial();

        foreach (var entry in manifest.Servers)
        {
            // The choose control is offered only when there are at least two servers to pick from.
            Servers.Add(new ServerViewModel(entry, manifest.ModSetFor(entry), CopySearchId, SelectServer, () => IsSignedIn, () => SignInCommand.Execute(null), CopyPassword)
            {
                CanChoose = manifest.Servers.Count > 1
            });
        }

        if (Servers.Count > 0)
        {
            // The first server is selected by default so the play state has a target as soon as
            // the list is filled.
            Servers[0].IsSelected = true;
        }

        foreach (var creator in manifest.Creators)
        {
            Creators.Add(new CreatorViewModel(creator, path => OpenLink(path)));
        }

        foreach (var page in manifest.WebsitePages)
        {
            WebsitePages.Add(new LinkRow(page.Title, new RelayCommand(() => OpenLink(page.Url.AbsoluteUri))));
        }

        ShowModSet();

        RaiseLists();
        // The community's description and streamers are fetched after the manifest, without delaying its first display.
        _ = DescribeCommunityAsync(manifest);
        _ = LoadStreamersAsync(manifest);

        // Checks and the server refresh do not depend on each other and run side by side.
        await Task.WhenAll(RunChecksAsync(), RefreshServersAsync());
    }

    async Task RunChecksAsync()
    {
        // A re-read while one run is in flight reads the list being rebuilt; the moving-out and the
        // write below are not safe to run twice either.
        if (_manifest is null || IsChecking)
        {
            return;
        }
        IsChecking = true;
        try
        {
            // The selected server's mod set replaces the manifest's list for this run; with no
            // selection the whole manifest list is checked.
            CommunityManifest manifest = _manifest with { Mods = ActiveModSet?.Mods ?? _manifest.Mods };
            LauncherEnvironment environment = await Task.Run(_services.Detector.Detect);

            // If at all, only once, and only while the game is not running.
            if (!_backupsMovedOut && await Task.Run(() => _services.Processes.IsRunning("amtrucks")) is false)
            {
                // The flag is set before the move, so a move that throws is not tried again on the
                // next run.
                _backupsMovedOut = true;
                await Task.Run(() => MoveBackupsOut(environment));
            }

            if (!_retiredRadioLooked)
            {
                await Task.Run(() => RemoveRetiredRadio(environment));
            }

            // The optional mods installed by default follow the settings before the checks read the
            // mod folder; a settings save reloads through here too.
            await Task.Run(() => ApplyDefaultOnMods(manifest, environment));

            LookAtModOrder(environment.AtsDocumentsPath);
            ModOrderSettings modOrder = _settings.ModOrder;
            bool aligns = _settings.AlignConvoyAtDeparture;
            var pending = _settings.PendingProfileChanges;
            var declined = _settings.DeclinedMods;
            // Copied into locals first, so the worker thread reads the values taken here and not
            // whatever the settings hold later.
            IReadOnlyList<CheckItem> items = await Task.Run(() => _services.Checks.RunAsync(
                environment, manifest, CancellationToken.None, pending, modOrder, aligns, declined));
            ShowDetection(environment);
            OptionalModsPanel.RefreshAsync();
            ModOrder.Show(manifest, modOrder.Last);
            // The list is cleared only once the new results are in hand, so it is never empty
            // while the checks are awaited.
            Checks.Clear();
            foreach (CheckItem item in items)
            {
                // Only a check that was recorded before with another status counts as just turned
                // Ok; on the first run after start no check is marked, since the dictionary holds
                // nothing yet.
                bool justTurnedOk = item.Status == CheckStatus.Ok && _previousStatuses.TryGetValue(item.Id, out var before) && before is not CheckStatus.Ok;
                Checks.Add(new CheckItemViewModel(item, RunFixAsync, Report) { JustTurnedOk = justTurnedOk });
                _previousStatuses[item.Id] = item.Status;
            }
            // Locks the play buttons while the community's mods still need an update.
            ModUpdate.Offer(CheckRunner.ModUpdateIn(items));
            // Access waits while ModUpdate is locked, which keeps play closed until the mods are
            // updated.
            Access.WaitsForUpdate(ModUpdate.IsLocked);

            Access.ManifestChanged();

            _services.Log.Info($"Checks: {string.Join(", ", items.Select(item => $"{item.Id}={item.Status}"))}");
            await RefreshWorkshopStateAsync();
        }
        finally
        {
            IsChecking = false;
        }
    }
    /// <summary>
    /// A failed sign-in: the reason on screen, and the technical detail after the steps in the
    /// diagnostic the player can copy for the team.
    /// </summary>
    private void Report(string message, string detail)
    {
        StatusText = SignInError = message;
        SignInDiagnostic = SignInDiagnostic is null ? detail : SignInDiagnostic + "\r\n" + detail;
    }

    async Task BeginSignInAsync()
    {
        // Does nothing while an attempt is running, or when the player is signed in and the
        // community does not ask for a new sign-in.
        if (IsSigningIn || IsSignedIn && !Community.NeedsSignIn)
        {
            return;
        }

        // Cancelling another attempt overwrites the field, so this one disposes its own handle,
        // not whatever the field holds when it ends.
        using CancellationTokenSource attempt = _signIn = new CancellationTokenSource();
        IsSigningIn = true;
        SignInError = null;
        SignInDiagnostic = null;
        StatusText = "Termine la connexion dans ton navigateur…";
        // Our steps, gathered as they happen. Cancellation is raised on this UI thread (the button); the worker reads it.
        var steps = new List<string>();
        // Captured here, on the UI thread, because inside Task.Run there is no context; the worker
        // posts its diagnostic updates back through it.
        System.Threading.SynchronizationContext? ui = System.Threading.SynchronizationContext.Current;

        try
        {
            // Read on the UI thread before the work moves to the thread pool, so the browser's
            // result page uses the name shown when the attempt began.
            string? communityName = CommunityName;
            SignInHandOff? handOff = await Community.BeginSignInAsync(attempt.Token);
            ulong steamId = await Task.Run(() => _services.SignIn.RunAsync(
                loginUrl => _services.Shell.Open(loginUrl.AbsoluteUri),
                success => Messages.SignInResultPage(success, communityName),
                SignInTimeout,
                attempt.Token,
                progress => ui?.Post(_ => ShowSignInLink(progress), null),
                step =>
                {
                    lock (steps)
                    {
                        steps.Add(step);
                    }
                    ui?.Post(_ => { lock (steps) { SignInDiagnostic = string.Join("\r\n", steps); } }, null);
                },
                handOff));

            // A persona is stored only when the community server took part in the sign-in; a
            // Steam-only sign-in clears any earlier one.
            _settings = _settings with { VerifiedSteamId = steamId, SignedInPersona = handOff is not null ? (Community.SessionName ?? string.Empty) : string.Empty };
            _services.Settings.Save(_settings);
            _services.Log.Info(handOff is null ? "Steam sign-in confirmed." : "Steam sign-in confirmed by the community server.");
            // With no handoff but a community API present, the server did not answer, so the
            // player is told the sign-in holds on this PC only.
            StatusText = handOff is null && Community.HasApi
                ? "Le serveur de la communauté ne répond pas : tu es connecté sur ce PC seulement. Reconnecte-toi plus tard pour la communauté."
                : "Connecté avec Steam.";
            Avatar = null; // re-fetch for the new identity; the same steam id keeps its picture via the cache
            Task verification = Community.SignedIn(steamId);
            Journal.SetIdentity(SignedInId, SignedInName);
            _ = LoadProfileAsync(steamId);
            _ = OfferSharingAsync(steamId, verification, handOff is not null);
            AttentionRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (OperationCanceledException)
        {
            // A cancel is the player's own choice, so it is shown as a status and not reported as
            // a failure.
            StatusText = SignInError = Messages.SignInFailed(SteamSignInFailure.Cancelled);
        }
        catch (SteamSignInException ex)
        {
            _services.Log.Error($"Steam sign-in failed: {ex.Failure} - {ex.Message}");
            Report(Messages.SignInFailed(ex.Failure), $"{ex.Failure}: {ex.Message}");
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or System.Net.Sockets.SocketException or InvalidOperationException)
        {
            _services.Log.Error("Steam sign-in failed unexpectedly", ex);
            Report(Messages.SignInUnexpected(ex.Message), ex.GetType().Name + ": " + ex.Message);
        }
        finally
        {
            // Cleared whatever the outcome, so a later cancel cannot reach the handle this attempt
            // disposes.
            _signIn = null;
            _signInLink = null;
            SignInLinkNote = null;
            IsSigningIn = false;
            // Whatever happened, including cancellation, which never fires the sign-in event.
            RaiseAccount();
        }
    }
}
