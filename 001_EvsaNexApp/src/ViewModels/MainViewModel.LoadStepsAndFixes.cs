/*
 * Turns the detected game setup and the community manifest into what the main window shows, and
 * carries out the fixes that checks offer. The manifest location, Workshop details and Steam
 * profile come from remote or local sources. After each await, the code checks whether the current
 * manifest, shown mod set or verified Steam id has changed, and drops results that no longer
 * apply. The server refresh is guarded by `_isRefreshingServers` so that only one refresh runs at
 * a time. `RunFixAsync` sends each check's `FixAction` to one handler. Most handlers write a
 * config file, report through `StatusText` or `check.Note`, and call `RunChecksAsync` again on
 * success so the checks show the new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Api;
using EvsaNex.Core.Audio;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Signing;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Workshop;

namespace EvsaNex.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Picks the manifest source in this order: the options value, then the saved setting
    /// (trimmed), then either a manifest file beside the executable or
    /// `ManifestLoader.BuildManifestUrl`. Blank or whitespace values are treated as absent.
    /// </summary>
    string? ResolveManifestLocation()
    {
        if (!string.IsNullOrWhiteSpace(_services.Options.ManifestLocation)) return _services.Options.ManifestLocation;
        if (!string.IsNullOrWhiteSpace(_settings.ManifestLocation)) return _settings.ManifestLocation.Trim();

        var beside = Path.Combine(AppContext.BaseDirectory, LocalManifestFileName);
        // A dev build is one with no trusted signature keys, or one given a dev update key. For
        // example, a build with keys and no dev key gives `devBuild` false.
        var devBuild = !TrustedSignatures.BuildHasKeys || _services.Options.DevUpdateKey != null;
        // A local file that a release build ignores is only logged, so the user can see why their
        // file had no effect.
        if (File.Exists(beside) && !devBuild) _services.Log.Info($"'{beside}' ignored: a release build reads only its community's signed manifest.");
        // The beside-executable file wins only when it exists and this is a dev build; every other
        // case returns the built-in manifest URL.
        return !devBuild || !File.Exists(beside) ? ManifestLoader.BuildManifestUrl : beside;
    }

    /// <summary>
    /// Does nothing when offline art is requested. HTTP failures and cancellations are logged
    /// rather than thrown; any other exception reaches the caller.
    /// </summary>
    async Task DescribeCommunityAsync(CommunityManifest manifest)
    {
        if (_services.Options.OfflineArt) return;

        try
        {
            // Iterates a copy, so the `Creators` list can change during the awaits without
            // breaking the loop.
            foreach (var creator in Creators.ToList())
                creator.Avatar = await _services.Images.GetAsync(creator.Entry.AvatarUrl);

            // Captured before the collection request so the check after the await can tell whether
            // the user switched sets meanwhile.
            var shownSet = ActiveModSet;
            var id = shownSet?.WorkshopCollectionId;
            if (id != null)
            {
                var ids = await _services.Workshop.GetCollectionItemsAsync(id, CancellationToken.None);
                // If the manifest was replaced or another mod set is shown, the collection belongs
                // to an old selection and is discarded. The file-details fetch below is skipped
                // too.
                if (_manifest != manifest || ActiveModSet != shownSet) return;
                // Only ids not already listed are added, so calling this again never duplicates
                // entries. New entries are built from the id alone until `Describe` fills them in
                // below.
                foreach (var itemId in ids.Where(id => WorkshopItems.All(item => item.Id != id)))
                {
                    WorkshopItems.Add(new WorkshopItemViewModel(itemId, itemId, false, OpenWorkshopPage));
                }
                // Lists are raised and the local install state is read before the details request,
                // so new items appear right away.
                RaiseLists();
                await RefreshWorkshopStateAsync();
            }

            // Details are requested for every listed item. Replies whose id is no longer in the
            // list are skipped.
            var files = await _services.Workshop.GetFileDetailsAsync(WorkshopItems.Select(item => item.Id).ToList(), CancellationToken.None);
            foreach (var info in files)
            {
                var item = WorkshopItems.FirstOrDefault(item => item.Id == info.Id);
                if (item == null) continue;
                item.Describe(info);
                item.Preview = await _services.Images.GetAsync(info.PreviewUrl);
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            _services.Log.Error($"Workshop details unavailable: {exception.Message}", null);
        }
    }

    /// <summary>
    /// Fetches the profile XML for `steamId`, unless offline art is requested.
    /// </summary>
    async Task LoadProfileAsync(ulong steamId)
    {
        if (_services.Options.OfflineArt) return;

        try
        {
            var xml = await _services.SteamWeb.GetStringAsync(SteamProfile.ProfileXmlUrl(steamId));
            // The verified account can change while the request is pending. A reply for any other
            // id is dropped.
            if (_settings.VerifiedSteamId != steamId) return;

            var persona = SteamProfile.ParsePersona(xml);
            // Settings are written only when a non-null persona differs from the saved one, so a
            // normal load does not rewrite the file. The journal identity is set after the save.
            if (persona != null && persona != _settings.SignedInPersona)
            {
                _settings = _settings with { SignedInPersona = persona };
                _services.Settings.Save(_settings);
                Journal.SetIdentity(SignedInId, SignedInName);
            }
            // The avatar is still fetched when the persona is unchanged.
            Avatar = await _services.Images.GetAsync(SteamProfile.ParseAvatarUrl(xml));
            RaiseAccount();
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            _services.Log.Error($"Steam profile unavailable: {exception.Message}", null);
        }
    }

    /// <summary>
    /// Stores the environment that the Workshop refresh, convoy settings and alignment read from
    /// `_environment`. It then rebuilds the detection list from empty, so repeated calls replace
    /// the rows instead of appending.
    /// </summary>
    void ShowDetection(LauncherEnvironment environment)
    {
        _environment = environment;
        var ats = environment.Ats;
        Detection.Clear();
        Detection.Add(new LabelledValue("Steam", environment.SteamPath ?? "introuvable"));
        Detection.Add(new LabelledValue("Jeu", ats?.InstallPath ?? "introuvable"));
        Detection.Add(new LabelledValue("Version du jeu", ats == null ? "introuvable" : Messages.VersionWithBuild(ats.Version, ats.BuildId)));
        Detection.Add(new LabelledValue("Dossier du jeu (Documents)", environment.AtsDocumentsPath ?? "introuvable"));
        Detection.Add(new LabelledValue("Dossier mod", environment.ModFolder ?? "introuvable"));
        // Profiles are joined with commas. Each line is flagged by whether that profile is stored
        // in Steam Cloud.
        Detection.Add(new LabelledValue("Profils", environment.Profiles.Count == 0
            ? "aucun profil trouvé" : string.Join(", ", environment.Profiles.Select(profile =>
                Messages.ProfileLine(profile.Name, profile.Storage == ProfileStorage.SteamCloud)))));
        Detection.Add(new LabelledValue("Manifeste utilisé", _manifestLocation ?? "introuvable"));
        Detection.Add(new LabelledValue("Journaux du lanceur", _services.Paths.LogFolder));
        RaiseAccount();
        Journal.SetContext(environment, _manifest);
    }

    /// <summary>
    /// Gathers every driving config file of every profile plus the game's own config, and asks the
    /// config service to move backups out of them. Each path the service reports back is logged as
    /// still pending. Without a documents folder nothing is done.
    /// </summary>
    void MoveBackupsOut(LauncherEnvironment environment)
    {
        var documents = environment.AtsDocumentsPath;
        if (documents == null) return;
        var configFiles = environment.Profiles.SelectMany(profile => DrivingConfigFiles.For(profile, documents).All)
            .Append(environment.ConfigPath);
        foreach (var stillOpen in _services.Config.MoveBackupsOut(configFiles))
            _services.Log.Error($"Backup not moved out of the game's folders yet: {stillOpen}", null);
    }

    void RemoveRetiredRadio(LauncherEnvironment environment)
    {
        // A sweep that could not read a list yet keeps asking until one reads cleanly.
        var swept = new RetiredRadio(() => _services.Processes.IsRunning("amtrucks"), () => DateTimeOffset.Now)
            .RemoveFrom(environment.AtsDocumentsPath);
        // Failed (the list could not be read or written) leaves the flag false so the sweep is
        // tried again later; any other outcome counts as looked at.
        _retiredRadioLooked = swept.Outcome != RetiredRadioOutcome.Failed;
        // `Removed` and `NotThere` are the expected results and stay silent. Any other outcome,
        // including `Failed`, is logged with the backup's file name and the error when present.
        if (swept.Outcome is not RetiredRadioOutcome.Removed and not RetiredRadioOutcome.NotThere)
        {
            _services.Log.Info($"Retired Overdrive radio in the game's radio list: {swept.Outcome}"
                + $"{(swept.Backup == null ? string.Empty : ", copy " + Path.GetFileName(swept.Backup))}"
                + $"{(swept.Error == null ? string.Empty : " (" + swept.Error + ")")}.");
        }
    }

    /// <summary>
    /// `ModOrderWatch.Refresh` returns the same instance when nothing changed, so reference
    /// equality is the no-change test. A new instance is saved even when its `Last` reading is
    /// unchanged. The method returns true only when `Last` itself differs.
    /// </summary>
    bool LookAtModOrder(string documentsFolder)
    {
        var before = _settings.ModOrder;
        var after = ModOrderWatch.Refresh(before, documentsFolder, () => _services.Processes.IsRunningQuick("amtrucks"));
        if (ReferenceEquals(before, after)) return false;

        SaveJournalSettings(_settings with { ModOrder = after });
        // The same `Last` here means the newest game log gave no complete `[mods]` block, so the
        // earlier reading was kept.
        _services.Log.Info(after.Last == before.Last
            ? "Mod order: the last game log has no complete [mods] block; the previous reading stays."
            : $"Mod order: profile '{after.Last?.Profile}', {after.Last?.Mods.Count} active mod(s): "
              + $"{string.Join(", ", after.Last?.Mods.Select(mod => mod.Id) ?? [])}.");
        return after.Last != before.Last;
    }

    /// <summary>
    /// Returns at once when there are no items or no detected game. The local state is read on a
    /// pool thread so the file reads stay off the UI thread.
    /// </summary>
    async Task RefreshWorkshopStateAsync()
    {
        if (WorkshopItems.Count == 0 || _environment?.Ats is not { } ats) return;
        var local = await Task.Run(() => WorkshopLocalState.Read(ats.LibraryPath));
        var changed = false;
        foreach (var item in WorkshopItems)
        {
            var state = local.GetState(item.Id);
            // Only items whose state differs are updated and logged. Summary and play state are
            // raised once at the end, and only if at least one item changed.
            if (item.State == state) continue;
            _services.Log.Info($"Workshop {item.Id}: {item.State} -> {state}");
            item.State = state;
            changed = true;
        }
        if (changed) { Raise(nameof(WorkshopSummary)); RaisePlayState(); }
    }

    async Task RefreshServersAsync()
    {
        // Overlapping calls return at once. The flag is cleared in `finally`, so an exception or
        // the early return on a null manifest cannot leave it set.
        if (_isRefreshingServers) return;
        _isRefreshingServers = true;

        try
        {
            // The manifest is captured once, so a swap during the query cannot mix two manifests.
            var manifest = _manifest;
            if (manifest == null) return;
            var fromApi = Community.LatestStatus;
            // With the community API, the query uses its latest status; otherwise it uses the
            // overload that takes only the manifest, which the log line reports as A2S.
            foreach (var reading in await Task.Run(() => Community.HasApi
                ? _services.Servers.QueryAsync(manifest, fromApi, CancellationToken.None)
                : _services.Servers.QueryAsync(manifest, CancellationToken.None)))
            {
                // Readings are matched to shown servers by `Entry`; readings for entries not shown
                // are ignored.
                var server = Servers.FirstOrDefault(candidate => candidate.Entry == reading.Entry);
                if (server == null) continue;
                // An existing API id is kept when a reading has none. A missing check time falls
                // back to now.
                server.ApiId = reading.ApiId ?? server.ApiId;
                server.Apply(reading.Status, reading.CheckedAt ?? DateTimeOffset.Now, reading.History);
                FetchServerPasswordAsync(server);
                var status = reading.Status;
                // The player count from the server info is logged next to the number of players
                // that carry a non-blank name.
                _services.Log.Info($"Server {server.Address} via {(reading.IsFromApi ? "API" : "A2S")}: "
                    + (status.IsOnline ? $"online, {status.Info?.Players} player(s), "
                       + $"{status.Players.Count(player => !string.IsNullOrWhiteSpace(player.Name))} named"
                       : $"offline ({status.Failure})"));
            }
            LastServerRefresh = Messages.LastRefresh(DateTimeOffset.Now);
            Raise(nameof(OnlineTotal));
            Raise(nameof(OnlineTotalText));
            Raise(nameof(HasOnlineServer));
        }
        finally
        {
            _isRefreshingServers = false;
            // Asks WPF to requery commands, since their enabled state may depend on the refresh
            // flag.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Fetches a password at most once per server. It skips servers with no API id, servers with a
    /// known password, and any call while the community is not connected.
    /// </summary>
    async Task FetchServerPasswordAsync(ServerViewModel server)
    {
        if (server.ApiId is not { } id || server.ServerPassword != null || !Community.IsConnected) return;
        server.ServerPassword = await Community.GetServerPasswordAsync(id);
    }

    /// <summary>
    /// Maps each fix kind to its handler; unknown kinds complete without doing anything. Opening a
    /// link and showing mod-order help are synchronous, so they are wrapped in completed tasks.
    /// Plugin install needs consent; removal does not.
    /// </summary>
    Task RunFixAsync(CheckItemViewModel check) => check.Item.Fix switch
    {
        FixAction.OpenUri openUri => Task.FromResult(OpenLink(openUri.Uri)),
        FixAction.SetConvoySize convoy => FixConvoySizeAsync(check, convoy),
        FixAction.DownloadMod mod => DownloadModAsync(check, mod),
        FixAction.InstallPlugin install => ChangePluginAsync(check, () => _services.PluginInstaller.Install(install.GameInstallPath, _services.Plugin),
            "Plugin installé. Au prochain démarrage, le jeu affiche un avertissement « SDK » : c'est normal, clique OK.", needsConsent: true),
        FixAction.RemovePlugin remove => ChangePluginAsync(check, () => _services.PluginInstaller.Remove(remove.GameInstallPath),
            "Plugin retiré du dossier du jeu. Ton Logbook reste sur ce PC.", needsConsent: false),
        FixAction.SetSaveFormat save => FixSaveFormatAsync(check, save),
        FixAction.AlignConvoySettings align => AlignConvoyAsync(check, align),
        FixAction.RestoreConvoySettings restore => RestoreConvoyAsync(check, restore),
        FixAction.UnlockFps unlock => FixConfigValueAsync(check, unlock.ConfigPath, "t_locked_fps", "0",
            "Images par seconde déverrouillées (t_locked_fps à 0) : ça prend effet au prochain lancement du jeu."),
        FixAction.RestoreDirectX11 restore => RestoreDirectX11Async(restore),
        FixAction.ShowModOrderHelp => Task.FromResult(ModOrder.IsHelpOpen = true),
        FixAction.MoveStrayMods strays => MoveStrayModsAsync(check, strays),
        _ => Task.CompletedTask,
    };

    /// <summary>
    /// Moves the listed files aside on a pool thread. If the game is running, only a note is set on
    /// the check and no rescan runs.
    /// </summary>
    async Task MoveStrayModsAsync(CheckItemViewModel check, FixAction.MoveStrayMods fix)
    {
        var manifest = _manifest;
        try
        {
            var (holding, moved) = await Task.Run(() =>
                StrayModFiles.MoveAside(fix.ModFolder, fix.FileNames, _services.Processes, DateTimeOffset.Now, manifest));
            _services.Log.Info($"Mod folder: {moved.Count} old copie(s) moved aside to {holding}: {string.Join(", ", moved)}");
            StatusText = Messages.StrayModsMoved(moved.Count, holding);
        }
        catch (GameRunningException)
        {
            check.Note = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie.";
            return;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Partial move: report it before rescanning.
            if (exception is StrayMoveIncompleteException stopped)
                _services.Log.Info($"Mod folder: {stopped.Moved.Count} old copie(s) moved aside to {stopped.Folder} before a failure: {string.Join(", ", stopped.Moved)}");
            _services.Log.Error("Moving old mod copies aside failed", exception);
            await RunChecksAsync();
            StatusText = exception is StrayMoveIncompleteException partial
                ? Messages.StrayModsMoved(partial.Moved.Count, partial.Folder) + " Un fichier est utilisé par un autre programme : ferme le jeu (et ce qui l'ouvre), puis réessaie."
                : "Un fichier est utilisé par un autre programme : ferme le jeu (et ce qui l'ouvre), puis réessaie.";
            return;
        }
        await RunChecksAsync();
    }

    /// <summary>
    /// `RestoreDirectX11` returns the status text itself. The rescan runs whatever that text says,
    /// and exceptions from the restore are not caught here.
    /// </summary>
    async Task RestoreDirectX11Async(FixAction.RestoreDirectX11 fix)
    {
        StatusText = Graphics.RestoreDirectX11(fix.ConfigPath);
        await RunChecksAsync();
    }

    async Task FixConvoySizeAsync(CheckItemViewModel check, FixAction.SetConvoySize fix)
    {
        try
        {
            var result = _services.Config.SetConvoySize(fix.ConfigPath, fix.Value);
            _services.Log.Info($"config.cfg: g_max_convoy_size set to {fix.Value}; changed={result.Changed}; backup={result.BackupPath}");
            // A null backup path is read as "the file already had this value".
            StatusText = result.BackupPath == null
                ? "config.cfg était déjà correct."
                : Messages.ConvoyFixed(result.BackupPath);
        }
        catch (GameRunningException)
        {
            check.Note = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie.";
            return;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("config.cfg fix failed", exception);
            check.Note = exception.Message;
            return;
        }
        await RunChecksAsync();
    }

    /// <summary>
    /// Builds the change as a closure that either `Journal.RequireConsent` or a direct call runs,
    /// so with consent the change happens only as that call allows. The returned task is already
    /// complete, so callers wait for neither the change nor the rescan.
    /// </summary>
    Task ChangePluginAsync(CheckItemViewModel check, Action change, string done, bool needsConsent)
    {
        var run = () =>
        {
            try
            {
                change();
                _services.Log.Info(done);
                StatusText = done;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                check.Note = exception.Message;
                return;
            }
            // The rescan is started without being awaited; the closure cannot await it.
            _ = RunChecksAsync();
        };
        if (needsConsent) Journal.RequireConsent(run);
        else run();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets `g_save_format` to 2 through the shared config writer.
    /// </summary>
    Task FixSaveFormatAsync(CheckItemViewModel check, FixAction.SetSaveFormat fix) => FixConfigValueAsync(
        check, fix.ConfigPath, "g_save_format", "2",
        "config.cfg corrigé : ton solde, ton bilan, tes prêts et tes chauffeurs apparaîtront après ta prochaine sauvegarde dans le jeu.");

    /// <summary>
    /// Writes one cvar into the given config. A running game sets a note; IO and access errors are
    /// logged and shown on the check. A rescan runs only after a successful write.
    /// </summary>
    async Task FixConfigValueAsync(CheckItemViewModel check, string configPath, string cvar, string value, string done)
    {
        try
        {
            var result = _services.Config.SetValue(configPath, cvar, value);
            _services.Log.Info($"config.cfg: {cvar} set to {value}; changed={result.Changed}; backup={result.BackupPath}");
            StatusText = done;
        }
        catch (GameRunningException)
        {
            check.Note = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie.";
            return;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("config.cfg fix failed", exception);
            check.Note = exception.Message;
            return;
        }
        await RunChecksAsync();
    }

    /// <summary>
    /// The manifest's sync settings are passed through `WinterWeather.Apply` with the mod folder.
    /// The list is empty when no manifest is loaded.
    /// </summary>
    IReadOnlyList<ConvoySetting> ConvoySettings =>
        _manifest is { } community ? WinterWeather.Apply(community.Game.Sync, _environment?.ModFolder) : [];

    /// <summary>
    /// For example, a setting with cvar `g_max_convoy_size`, value 8 and file `config.cfg` gives
    /// `g_max_convoy_size=8 (config.cfg)`; several settings are joined with commas.
    /// </summary>
    static string ConvoyLogText(IEnumerable<ConvoySetting> settings) =>
        string.Join(", ", settings.Select(setting => $"{setting.Cvar}={setting.Value} ({setting.File})"));

    async Task AlignConvoyAsync(CheckItemViewModel check, FixAction.AlignConvoySettings fix)
    {
        // Without a documents folder no profile files can be found, so the missing-config note is
        // shown instead.
        if (_environment?.AtsDocumentsPath is not { } documents)
        {
            check.Note = "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie.";
            return;
        }
        try
        {
            var files = DrivingConfigFiles.For(fix.ProfileConfig, documents);
            // The wanted settings and current settings are captured before the pool thread starts,
            // so the worker sees one fixed snapshot.
            var wanted = ConvoySettings;
            var settings = _settings;
            var change = await Task.Run(() => _profileChanges.AlignConvoy(wanted, files, settings));
            // The returned settings are saved whatever the outcome, including `Pending`.
            SaveJournalSettings(change.Settings);
            _services.Log.Info($"Convoy settings [{ConvoyLogText(wanted)}] for {fix.ProfileConfig}: {change.Outcome}.");
            StatusText = change.Outcome switch
            {
                ProfileChangeOutcome.AlreadyInPlace => "Tes réglages du dorlavan étaient déjà pareils comme ceux du serveur.",
                ProfileChangeOutcome.Pending => "Le jeu est ouvert : tes réglages du dorlavan seront alignés au prochain lancement par le bouton Jouer.",
                _ => "Tes réglages du dorlavan sont maintenant pareils comme ceux du serveur. Une copie de tes anciens réglages est gardée.",
            };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("Convoy settings alignment failed", exception);
            // `FileNotFoundException` is an `IOException`, so it passes the filter and gets the
            // missing-config note; other errors show their own message.
            check.Note = exception is FileNotFoundException
                ? "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie."
                : exception.Message;
            return;
        }
        await RunChecksAsync();
    }
}
