using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Views;
using EvsaNex.Core;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Community;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Tutorial;
using EvsaNex.Core.Workshop;
using EvsaNex.App.Services;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Signing;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The launcher's window: loads the community manifest, lets the player check their
/// installation, runs the mod order check and launches the same mod set as the chosen
/// server.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    public string Version => typeof(MainViewModel).Assembly.GetName().Version?.ToString(3) ?? "0";
    public string CopyrightLine => Branding.CopyrightLine;

    public string LegalNotice =>
        "Lanceur communautaire non officiel, sans lien avec SCS Software. American Truck Simulator "
        + "est une marque de SCS Software. Les mods du Workshop appartiennent à leurs auteurs. "
        + "Musique : « Overdrive Québec ».";

    public void LoadSettings()
    {
        // Everything below reads from these freshly loaded settings, so this must run first.
        _settings = _services.Settings.Load();
        Troubleshoot.SetNotice(_settings.Troubleshoot.Notice);
        // When the settings file could not be used as-is, it was set aside and is not overwritten;
        // the player is told through the journal notice.
        if (Messages.SettingsKept(_services.Settings.LastRead) is { } keptAside)
        {
            _services.Log.Info(
                $"Settings not loaded as they are ({_services.Settings.LastRead.Outcome}), "
                + $"kept at {_services.Settings.LastRead.KeptAt}; not saved over.");
            Journal.ShowNotice(keptAside);
        }
        ManifestLocationInput = _settings.ManifestLocation;
        _autoRefresh = _settings.AutoRefreshServers;
        SkipIntro = _settings.SkipIntro;
        ReduceMotion = _settings.ReduceMotion;
        SeasonalTheme = _settings.SeasonalTheme;
        AlignConvoyAtDeparture = _settings.AlignConvoyAtDeparture;
        FullScreenDeparture = _settings.FullScreenDeparture;
        Audio.UseSavedSettings(_settings.Audio);
        Tutorial.UseLanguage(_settings.Language.StartsWith("en", StringComparison.OrdinalIgnoreCase)
            ? TutorialLanguage.English : TutorialLanguage.French);
        Raise(nameof(AutoRefresh));
        // Identity is set on the community and journal before any profile load or deep-link open
        // below uses them.
        Community.SetIdentity(SignedInId);
        Journal.SetIdentity(SignedInId, SignedInName);
        // Demo identities never load a profile.
        if (SignedInId is { } journalSteamId && !IsDemoIdentity)
        {
            _ = LoadProfileAsync(journalSteamId);
        }

        if (_services.Options.OpenJournalTab is { } openJournalTab)
        {
            // Clamped to 0–7, so an out-of-range tab from the command line still opens a valid
            // tab.
            Journal.Tab = Math.Clamp(openJournalTab, 0,7);
            Journal.IsOpen = true;
        }

        if (_services.Options.OpenRankings is { } rankingsRequest)
        {
            OpenRankingsFrom(rankingsRequest);
        }

        if (_services.Options.OpenDriver is { } driverLove)
        {
            _ = Community.OpenDriverAsync(driverLove);
        }

        // These launch options open one overlay directly; any value not listed here is ignored at
        // this point, and "notes", "modorder", "troubleshoot" and "fresh" open later, after
        // loading, during a capture.
        switch (_services.Options.OpenOverlay)
        {
            case "settings":
                IsSettingsOpen = true;
                break;
            case "about":
                IsAboutOpen = true;
                break;
            case "mods":
                IsModSheetOpen = true;
                break;
            case "checks":
                IsChecksOpen = true;
                break;
            case "erase":
                Community.IsEraseOpen = true;
                break;
            case "driving":
                Driving.Open();
                break;
            case "rewards":
                Rewards.IsOpen = true;
                break;
            case "graphics":
                Graphics.Open(_services.Options.GraphicsTab);
                Graphics.ShowForCapture(
                    _services.Options.UpscalingPath,
                    _services.Options.GraphicsStep,
                    _services.Options.DiagnosisMode);
                break;
            case "sharing":
                IsSharingPromptOpen = true;
                break;
            case "consent":
                IsConsentUpgradeOpen = true;
                break;
            case "driving-consent":
                IsDrivingConsentOpen = true;
                break;
            case "tutorial":
                if (_services.Options.TutorialLanguage is { } tutorialLanguageScreenshot)
                {
                    Tutorial.UseLanguage(tutorialLanguageScreenshot);
                }

                _tutorialOffered = true;
                // The requested tutorial screen is 1-based and the tutorial is 0-based; without
                // one it opens on the first screen, e.g. 3 opens index 2.
                Tutorial.Open((_services.Options.TutorialScreen ?? 1) - 1);
                break;
        }

        if (_services.Options.StaffSample is { } staffSample)
        {
            _ = Community.OpenStaffSampleAsync(staffSample);
        }

        if (_services.Options.GateSample is { } gateSample)
        {
            Gate.ShowSample(gateSample);
        }

        if (_services.Options.GuideSample is { } guideSample)
        {
            Guide.ShowSample(guideSample);
        }

        if (_services.Options.OptionalSample is { } optionalSample)
        {
            OptionalModsPanel.ShowSample(optionalSample);
        }
    }

    public async Task InitializeAsync()
    {
        // Kick off an update check immediately, concurrently with the first
        // manifest load, so the banner appears as soon as the check completes
        // rather than waiting for the manifest to finish loading first.
        Task updateCheck = CheckForUpdateAtStartAsync();
        await LoadAsync();
        Graphics.CheckDeparture();
        ApplyTimers();
        if (_services.Options.UpdatedFrom is { } updatedFrom)
        {
            StatusText = Messages.UpdateDone(updatedFrom);
        }
        else if (_services.Options.DocumentsFolder is { } dryRun
            && _services.Options.ScreenshotPath is null)
        {
            // Not during a capture: the banner would sit in the frame of every capture.
            StatusText = Messages.DryRun(dryRun);
        }

        // Records that this start got this far; the flag says whether the start followed an
        // update.
        Update.MarkStartedHealthy(_services.Options.UpdatedFrom is not null);

        // Wait for the update check to finish before opening any capture view.
        await updateCheck;
        OpenCaptureViewAfterLoad();
    }

    /// <summary>
    /// Fills the servers with a plausible session, for the captures only : no
    /// query is sent and nothing runs unless the online sample is asked for.
    /// </summary>
    private void ApplyOnlineSampleForCapture()
    {
        if (!_services.Options.OnlineSample)
        {
            return;
        }

        DateTimeOffset now = DateTimeOffset.UtcNow;
        A2sInfo info = new(17, "Overdrive Québec", "usa", "amtrucks", "American Truck Simulator",
            7, 128, 0, 'd', 'w', true, false, "1.61.3.18", 27015, null, null, null);
        A2sPlayer[] players =
        [
            new("Exemple Alpha", 0, TimeSpan.FromMinutes(95)),
            new("Exemple Bravo", 0, TimeSpan.FromMinutes(40)),
            new("Exemple Charlie", 0, TimeSpan.FromMinutes(12)),
        ];
        AtsServerMod[] mods =
        [
            new("Overdrive Base", false, false, 1, 1),
            new("Overdrive Camions", false, false, 2, 2),
        ];

        // Fourteen sample player counts handed to each server for the capture, the same series for
        // every server.
        int?[] counts = [2, 3, 3, 4, 4, 5, 6, 5, 6, 7, 7, 8, 7, 7];

        foreach (ServerViewModel server in Servers)
        {
            server.ServerPassword = "exemple";
            server.Apply(
                new ServerStatus(true, info, mods, players, "85568392936820328",
                    TimeSpan.FromMilliseconds(38), ServerFailure.None),
                now,
                counts);
        }

        RaiseLists();
    }

    /// <summary>
    /// Opens the capture view that needs the release notes and the manifest to have
    /// loaded first. In the application itself nothing waits for a capture.
    /// </summary>
    private void OpenCaptureViewAfterLoad()
    {
        if (_services.Options.ScreenshotPath is null)
        {
            return;
        }

        ApplyOnlineSampleForCapture();
        if (_services.Options.UpdateSample is { } updateSample)
        {
            Update.ShowSample(updateSample);
        }

        switch (_services.Options.OpenOverlay)
        {
            // Only opens when some news item has notes; otherwise nothing opens.
            case "notes" when News.FirstOrDefault(item => item.Notes is not null) is { } notesItem:
                Notes.OpenCommand.Execute(notesItem);
                break;
            case "modorder" when _manifest is { } activeManifest:
                ModOrder.Show(activeManifest, _settings.ModOrder.Last);
                ModOrder.IsHelpOpen = true;
                break;
            case "troubleshoot":
                // It tails a real file on disk : the capture shows the same text a
                // player would read, not an illustration of it.
                _ = Troubleshoot.ShowAsync();
                break;
            case "fresh":
                IsFreshStartOpen = true;
                break;
        }
    }

    /// <summary>
    /// Checks for a newer launcher at startup, alongside the first manifest load.
    /// A failed check is logged and goes no further.
    /// </summary>
    private async Task CheckForUpdateAtStartAsync()
    {
        try
        {
            await Update.CheckAsync(isManual: false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            _services.Log.Error("The update check at start failed", ex);
        }
    }

    public UpdateViewModel Update => _services.Update;

    public void SetWindowVisible(bool isVisible)
    {
        _isWindowVisible = isVisible;
        ApplyTimers();
        Audio.SetWindow(isVisible);
    }

    /// <summary>
    /// Keeps the server counter alive while the in-game overlay is on, even when the
    /// window itself is behind the game. Starts a refresh on entry when the selected
    /// server is not known to be online yet.
    /// </summary>
    private void WatchServersForOverlay(bool isWatching)
    {
        // Repeat calls with the same state do nothing, so timers are not reapplied and no refresh
        // is started twice.
        if (isWatching == _isOverlayWatching)
        {
            return;
        }
        _isOverlayWatching = isWatching;
        ApplyTimers();
        // With a sample count given, no real query is started; a server that is not watched is
        // never refreshed from here.
        if (isWatching && _services.Options.ServerSample is null
            && SelectedServer is { IsOnline: false, State: not ServerState.NotWatched } unknown)
        {
            Community.RequestStatus();
            _ = RefreshServersAsync();
        }
    }

    /// <summary>
    /// Reads the selected server for the in-game overlay. A sample player count, when
    /// given, stands in for the measured one.
    /// </summary>
    private OverlayServerReading? ReadServerForOverlay()
    {
        ServerViewModel? server = SelectedServer;
        if (server is null)
        {
            return null;
        }

        if (_services.Options.ServerSample is not { } playerCount)
        {
            return new OverlayServerReading(
                server.Name, server.IsOnline, server.State == ServerState.Offline,
                server.PlayerCountText, server.MaxPlayers);
        }

        // With a sample count, the server is shown online and not offline, using the manifest's
        // maximum rather than the measured one.
        return new OverlayServerReading(
            server.Name, true, false, playerCount.ToString(CultureInfo.InvariantCulture),
            server.Entry.MaxPlayers);
    }

    /// <summary>
    /// Re-reads the community's published manifest while the window is visible, with
    /// nothing in progress, and reloads when a copy from the web carries a newer serial.
    /// </summary>
    private async Task PickUpNewContentAsync()
    {
        // Skipped whenever the window is hidden, anything is in progress or any overlay is open,
        // so a reload never disturbs the player mid-task; only manifests loaded from a web address
        // are re-read.
        if (!_isWindowVisible
            || IsChecking || IsDeparting || IsSigningIn || IsSettingsOpen || IsModSheetOpen
            || IsChecksOpen || IsNewsPopupOpen || Notes.IsOpen || Poster.IsOpen
            || ModOrder.IsHelpOpen || Troubleshoot.IsOpen
            || _manifest is not { } current
            || _manifestLocation is not { } location || !ManifestLoader.IsWebAddress(location)) {
            return;
        }

        try
        {
            LoadedManifest fresh = await _services.ManifestLoader.LoadWithCacheAsync(
                location, CancellationToken.None);
            // Only a web copy with a strictly higher serial triggers a reload; a cached copy or
            // the same serial changes nothing.
            if (fresh.Origin == ManifestOrigin.Fresh && fresh.Manifest.Serial > current.Serial)
            {
                _services.Log.Info(
                    $"The community published new content (serial {fresh.Manifest.Serial}): reloading.");
                await LoadAsync();
            }
        }
        catch (ManifestException)
        {
            // The copy on the web is bad, and the one in service is the revert: nothing
            // changed, so there is nothing to reload and nothing worth telling anyone.
        }
    }

    private async Task LoadStreamersAsync(CommunityManifest manifest)
    {
        StreamersNote = string.Empty;
        Uri? contentFeed = manifest.CommunityContentUrl;
        // With offline art, only a loopback feed is still read.
        if (contentFeed is null || (_services.Options.OfflineArt && !contentFeed.IsLoopback))
        {
            Raise(nameof(StreamersNote));
            return;
        }

        // The client is created once and reused for later loads.
        _communityContent ??= new CommunityContentClient(
            LauncherHttp.Create(CommunityContentTimeout),
            TrustedSignatures.ForCommunityContent());
        // The last kept revision goes with the request so the client can compare against it.
        int kept = _settings.CommunityContentRevision;
        CommunityContentResult result = await _communityContent.LoadAsync(
            contentFeed, kept, CancellationToken.None);
        // Only an answer that still matches the manifest now shown is applied.
        if (_manifest != manifest)
        {
            return;
        }
        if (result.Content is not { } content)
        {
            _services.Log.Info(
                $"Community content not shown ({result.Outcome}): {result.Reason}");
            return;
        }

        _services.Log.Info(
            $"Community content revision {content.Revision}: {content.Streamers.Count} streamer(s), "
            + (content.IsSigned ? "signed" : "unsigned") + ".");
        // Only signed content raises the kept revision, and it never goes down, so unsigned
        // content cannot move it.
        if (content.IsSigned && content.Revision > kept)
        {
            _settings = _settings with { CommunityContentRevision = content.Revision };
            _services.Settings.Save(_settings);
        }
        if (content.Skipped > 0)
        {
            _services.Log.Info(
                $"Community content: {content.Skipped} entry(ies) left out (not as the schema says).");
        }
        _lastContent = content;
        RefreshStreamers();
    }

    /// <summary>
    /// Shows the kept content now : the cards stay still when the list is the same
    /// one they already show ; and entries the manifest already shows are never
    /// doubled. Safe to call again.
    /// </summary>
    public void RefreshStreamers()
    {
        if (_lastContent is not { } content)
        {
            return;
        }
        IReadOnlyList<CommunityStreamer> live = content.ShownAt(DateTimeOffset.UtcNow);
        // The current cards' URLs, compared below with the new list so the cards are rebuilt only
        // when the order or set actually changed.
        var desired = _streamerCards.Select(card => card.Entry.Url).ToList();
        // A streamer already shown by a manifest creator card, other than one of these streamer
        // cards, is left out so it never appears twice.
        var extras = live.Where(
            streamer => !Creators.Any(creator => creator.Entry.Url == streamer.ChannelUrl
                && !_streamerCards.Contains(creator))).ToList();
        if (!desired.SequenceEqual(extras.Select(streamer => streamer.ChannelUrl))) {
            foreach (CreatorViewModel duplicate in _streamerCards)
            {
                Creators.Remove(duplicate);
            }
            _streamerCards.Clear();
            foreach (CommunityStreamer streamer in extras)
            {
                // The platform name is shown only for a streamer with a single channel.
                string? accounts = streamer.AllChannels.Count == 1
                    ? Messages.PlatformName(streamer.Platform) : null;
                var card = new CreatorViewModel(
                    new CreatorEntry(streamer.DisplayName, Messages.StreamerRole(streamer.Languages), accounts,
                        streamer.ChannelUrl, null),
                    target => OpenLink(target), streamer.AllChannels);
                _streamerCards.Add(card);
                Creators.Add(card);
            }
        }
        // The note shows only for unsigned content that has at least one streamer on screen.
        StreamersNote = content.IsSigned || live.Count == 0
            ? string.Empty : "Liste fournie par le site de la communauté.";
        Raise(nameof(StreamersNote));
        Raise(nameof(HasCreators));
    }

    /// <summary>The server that the buttons below apply to.</summary>
    public ServerViewModel? SelectedServer => Servers.FirstOrDefault(server => server.IsSelected);

    private ModSet? ActiveModSet => _manifest?.ModSetFor(SelectedServer?.Entry);

    /// <summary>"Mod set: version" for the selected server (the server's version when it has one).</summary>
    public string ModSetTitle => Messages.ModSetTitle(ActiveModSet ?? new ModSet(string.Empty, string.Empty, Season.None, null, []));
    public string ModsActivationNote =>
        "« Téléchargé » ne veut pas dire « activé » : dans le jeu, active les mêmes mods dans le même "
        + "ordre que le serveur. À la connexion, « activer les mods de la session » le fait pour toi, "
        + "modules du dorlavan compris.";

    private void SelectServer(ServerViewModel chosen)
    {
        // Choosing the already selected server does nothing, so no reload or checks run again.
        if (chosen.IsSelected)
        {
            return;
        }

        foreach (ServerViewModel server in Servers)
        {
            // Exactly one server stays selected, since SelectedServer takes the first selected.
            server.IsSelected = server == chosen;
            server.Refresh();
        }

        ShowModSet();
        RaiseLists();
        if (_manifest is { } active)
        {
            _ = DescribeCommunityAsync(active);
        }

        RefreshChecksCommand.Execute(null);
    }

    private void ShowModSet()
    {
        WorkshopItems.Clear();
        foreach (ModEntry mod in ActiveModSet?.Mods ?? [])
        {
            // Only Workshop mods get a card here; mods from other sources are not listed.
            if (mod.Source == ModSource.Workshop)
            {
                WorkshopItems.Add(new WorkshopItemViewModel(mod.WorkshopId, mod.Name, mod.Required, OpenWorkshopPage));
            }
        }

        Raise(nameof(SelectedServer));
        Raise(nameof(ModSetTitle));
    }
}
