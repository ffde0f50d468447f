using System.Windows.Input;
using System.Windows.Media;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;
using EvsaNex.Core;
using EvsaNex.Core.Art;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Seasons;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Telemetry;
using EvsaNex.Core.Tutorial;
using EvsaNex.Core.Update;
using EvsaNex.Core.Workshop;

namespace EvsaNex.App.ViewModels;

/// <summary>The home screen: the community's servers, live, with a "Play" button.</summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>Opens the page describing the streamers' programme.</summary>
    public ICommand OpenStreamersPageCommand => field ??= new RelayCommand(
        () => OpenLink(_manifest!.StreamersPage!.AbsoluteUri),
        () => _manifest?.StreamersPage != null);

    public ICommand SubscribeCollectionCommand { get; }

    /// <summary>Starts sign-in on Steam's side.</summary>
    public ICommand SignInCommand { get; }

    /// <summary>Gives up on sign-in and returns to the launcher.</summary>
    public ICommand CancelSignInCommand { get; }

    /// <summary>Signs out.</summary>
    public ICommand SignOutCommand { get; }

    /// <summary>The community's name, displayed in the window's title.</summary>
    public string? CommunityName
    {
        get => _communityName;
        private set
        {
            // DepartureTitle is built from the community name, so it is raised only when the name
            // really changed.
            if (Set(ref _communityName, value))
            {
                Raise(nameof(DepartureTitle));
            }
        }
    }

    /// <summary>The manifest currently loaded.</summary>
    public CommunityManifest? LoadedManifest => _manifest;

    /// <summary>Why the manifest couldn't be loaded, if it couldn't.</summary>
    public string? ManifestError { get => _manifestError; private set => Set(
        ref _manifestError, value); }

    public string? ManifestNotice { get => _manifestNotice; private set => Set(ref _manifestNotice, value); }

    /// <summary>The one-line summary of the last check.</summary>
    public string StatusText { get => _statusText; private set => Set(ref _statusText, value); }

    /// <summary>The time of the last check.</summary>
    public string? LastServerRefresh { get => _lastServerRefresh; private set => Set(ref _lastServerRefresh, value);
    }

    /// <summary>Whether we're checking.</summary>
    public bool IsChecking { get => _isChecking; private set { if (Set(ref _isChecking, value)) { RaisePlayState(); 
        Raise(nameof(ShowCheckSkeleton)); } } }

    /// <summary>The checks' skeleton stands while we're checking and no check is shown yet.</summary>
    public bool ShowCheckSkeleton => IsChecking && Checks.Count == 0;

    /// <summary>Capture-only: shows the launcher as during its first checks.</summary>
    /// <remarks>The checks are emptied and the known servers forget their status.</remarks>
    internal void ShowFirstLoadForCapture()
    {
        // Clearing the checks before setting IsChecking makes ShowCheckSkeleton true; it is raised
        // again here because IsChecking may already have been true.
        Checks.Clear();
        IsChecking = true;
        Raise(nameof(ShowCheckSkeleton));
        foreach (var server in Servers)
        {
            server.ForgetStatusForCapture();
        }
        RaiseLists();
    }

    private bool IsDemoIdentity => _services.Options.DemoIdentity;
    /// <summary>The signed-in SteamID64, or null when signed out.</summary>
    public ulong? SignedInId => IsDemoIdentity ? DemoSteamId : _settings.VerifiedSteamId;

    /// <summary>Whether a Steam account is signed in (the demo identity counts).</summary>
    public bool IsSignedIn => SignedInId is not null;

    /// <summary>Whether the sign-in button should be offered.</summary>
    /// <remarks>Hidden while a sign-in is under way.</remarks>
    public bool ShowSignInButton => !IsSignedIn && !IsSigningIn;

    /// <summary>The Steam name of the signed-in driver.</summary>
    public string SignedInName => IsDemoIdentity
        ? DemoPersona
        : DriverNames.Pick(_settings.SignedInPersona, Community?.Me?.DisplayName
            ?? Community?.SessionName, SignedInId);

    /// <summary>The avatar's fallback letter, when no picture is available.</summary>
    public string SignedInInitial => SignedInName.Substring(0, 1).ToUpperInvariant();

    /// <summary>What the account button's tooltip says.</summary>
    public string AccountHint => IsSignedIn
        ? "Connecté avec Steam. Ton mot de passe n'est jamais passé par le lanceur."
        : "Connecte-toi pour tenir ton Logbook et apparaître au classement. La connexion se fait sur la page de Steam : ton mot de passe ne passe jamais par le lanceur.";

    /// <summary>Why sign-in failed, if it did.</summary>
    public string? SignInError { get => _signInError; private set => Set(ref _signInError, value); }

    /// <summary>
    /// Why, in one line, when the game would start under a <b>different account</b> from the one the launcher
    /// recognises.
    ///
    /// <para>Null when there's no mismatch, in demo identity, or when the account Steam is open on is unknown.</para>
    /// </summary>
    public string? GameAccountWarning
    {
        get
        {
            // The demo identity is never compared, and no warning shows while Steam's account is
            // unknown or the launcher is signed out.
            if (!IsDemoIdentity
                && SignedInId is { } expected
                && _environment?.Account is { } actual
                && actual.SteamId64 != expected)
            {
                return "Steam est ouvert sur un autre compte sur ce PC : le jeu démarrera sous ce compte-là, pas sous celui du lanceur.";
            }
            return null;
        }
    }

    public ImageSource? Avatar { get => _avatar; private set => Set(ref _avatar, value); }
    /// <summary>
    /// Requery is forced so commands bound to sign-in state re-enable as soon as it changes.
    /// </summary>
    public bool IsSigningIn { get => _isSigningIn; private set { if (Set(ref _isSigningIn, value)) { Raise(nameof(
        ShowSignInButton)); CommandManager.InvalidateRequerySuggested(); } } }
    /// <summary>
    /// Only online servers count, so a server that went offline adds none of its last known
    /// players.
    /// </summary>
    public int OnlineTotal => Servers.Where(server => server.IsOnline).Sum(server => server.PlayerCount);

    public string OnlineTotalText => Messages.OnlineCount(OnlineTotal);

    public bool HasOnlineServer => Servers.Any(server => server.IsOnline);

    public bool HasWorkshopItems => WorkshopItems.Count > 0;

    /// <summary>Whether the active set has a collection to subscribe to (and therefore to link from the banner).</summary>
    public bool HasCollection => ActiveModSet?.WorkshopCollectionId != null;
    public string WorkshopSummary
        => _environment is { Ats: null } && HasWorkshopItems
            ? "Steam ou le jeu est introuvable : impossible de suivre les mods Workshop."
            : Messages.WorkshopSummary(WorkshopItems.Count(item => item.IsInstalled), WorkshopItems.Count);
    public bool HasCreators => Creators.Count > 0;
    public bool HasNews => News.Count > 0;

    /// <summary>No server and a manifest: the explanation stands alone.</summary>
    public bool HasNoServer => _manifest != null && Servers.Count == 0;

    /// <summary>The next calendar event, the ones already under way included until they've passed.</summary>
    /// <remarks>The manifest's events and the server's convoys are taken together.</remarks>
    private CommunityEvent? NextEvent =>
        EventTimes.Next(
            (_manifest?.Events ?? Array.Empty<CommunityEvent>()).Concat(ConvoyDisplay.Events(Community.Convoys)),
            DateTimeOffset.Now);

    public bool HasEvent => NextEvent != null;

    /// <summary>The card's badge says "under way" when that's the case.</summary>
    public string EventKicker =>
        NextEvent is { } next && EventTimes.IsUnderWay(next, DateTimeOffset.Now) ? "EN CE MOMENT" : "ÉVÉNEMENT";
    public string EventTitle => NextEvent?.Title ?? string.Empty;

    /// <summary>The event's date and time.</summary>
    public string EventWhen => NextEvent is { } next ? Messages.EventWhen(next) : string.Empty;

    /// <summary>The countdown to the event.</summary>
    public string EventCountdown => NextEvent is { } next ? Messages.EventCountdown(next, DateTimeOffset.Now) : string.Empty;

    /// <summary>The card's chip.</summary>
    public string EventChip => NextEvent is { } next ? Messages.EventChip(next, DateTimeOffset.Now) : string.Empty;
    /// <summary>The card's description.</summary>
    public string? EventDescription => NextEvent?.Description;
    /// <summary>The server the next event is held on.</summary>
    public string? EventServer => NextEvent?.Server is { } server ? Messages.EventServer(server) : null;

    /// <summary>Allows the convoy to leave despite red checks.</summary>
    public bool OverrideChecks { get => _overrideChecks; set { if (Set(ref _overrideChecks, value)) {
        RaisePlayState(); } } }
    public int BlockingCount => Checks.Count(check => check.Item.BlocksPlay);

    /// <summary>Whether play is blocked: no manifest, a blocking check, or a required update.</summary>
    public bool IsBlocked
        => _manifest == null || BlockingCount > 0 || Update.IsRequired;

    /// <summary>
    /// Override lifts only IsBlocked: checking, a mod update at work or the gate still hold Play
    /// back whatever the driver chose.
    /// </summary>
    public bool CanPlay => !IsChecking && (!IsBlocked || OverrideChecks) && !ModUpdate.IsWorking && !Gate.Blocks;
    /// <summary>
    /// Unlike CanPlay, this ignores the override, so a driver leaving on red checks is never shown
    /// as ready.
    /// </summary>
    public bool IsReady => _manifest != null && !IsChecking && BlockingCount == 0 && !Update.IsRequired;
    public string PlayHint
    {
        get
        {
            if (IsChecking)
            {
                return "Vérification en cours…";
            }
            if (!IsBlocked)
            {
                return "Tout est prêt. Bonne route!";
            }
            // With no manifest and no override the hint is empty; the manifest error explains the
            // block instead.
            if (!OverrideChecks && _manifest != null)
            {
                return BlockingCount > 0 ? Messages.PlayBlocked(BlockingCount) : "Mise à jour obligatoire avant de rouler.";
            }
            return OverrideChecks ? "Des vérifications sont en rouge : tu pars à tes risques." : string.Empty;
        }
    }

    /// <summary>Whether the departure screen is showing.</summary>
    public bool IsDeparting { get => _isDeparting; private set => Set(ref _isDeparting, value); }

    /// <summary>Whether the launcher leaves once the game has started.</summary>
    public bool MinimiseAfterDeparture { get; private set; }

    /// <summary>The title of the window shown while the game starts.</summary>
    public string DepartureTitle => Messages.DepartureTitle(CommunityName);

    /// <summary>What the driver is waiting for, personalised once they're signed in.</summary>
    public string DepartureWelcome => IsSignedIn ? Messages.DepartureWelcome(SignedInName) : "Bonne route!";

    /// <summary>The session a driver waiting at departure can join by hand.</summary>
    public string? DepartureSearchId { get => _departureSearchId; private set => Set(ref _departureSearchId, 
        value); }

    /// <summary>What to do when ATS asks for a password on joining the session.</summary>
    public string? DeparturePasswordHint { get => _departurePasswordHint; private set => Set(ref _departurePasswordHint, 
        value); }

    /// <summary>Whether the session ID has just been copied.</summary>
    public bool DepartureIdCopied { get => _departureIdCopied; private set => Set(ref _departureIdCopied, value);
    }

    /// <summary>Whether the list refreshes on its own.</summary>
    public bool AutoRefresh { get => _autoRefresh; set { if (Set(ref _autoRefresh, value)) { ApplyTimers(); } } }

    /// <summary>Whether the intro is skipped.</summary>
    public bool SkipIntro { get => _skipIntro; set => Set(ref _skipIntro, value); }

    /// <summary>Whether animations are reduced.</summary>
    public bool ReduceMotion { get => _reduceMotion; set => Set(ref _reduceMotion, value); }

    /// <summary>Seasonal decorations.</summary>
    public bool SeasonalTheme { get => _seasonalTheme; set => Set(ref _seasonalTheme, value); }

    /// <summary>The saved seasonal-theme setting.</summary>
    public bool SeasonalThemeSaved => _settings.SeasonalTheme;

    /// <summary>Whether the convoy is aligned on the server when <b>Play</b> is clicked.</summary>
    public bool AlignConvoyAtDeparture {
        get => _alignConvoyAtDeparture;
        set => Set(ref _alignConvoyAtDeparture, value); }

    /// <summary>The checkbox's label.</summary>
    public string AlignConvoyAtDepartureLabel => "Toujours aligner mes réglages du dorlavan sur le serveur quand je clique sur Jouer";

    /// <summary>The manifest's one-click optional map, when there is one.</summary>
    public ModEntry? DefaultOnMod
        => _manifest?.Mods.FirstOrDefault(mod => mod is { Source: ModSource.Direct, Required: false, InstallByDefault: true });

    public bool HasDefaultOnMod => DefaultOnMod != null;

    public string DefaultOnModLabel
        => DefaultOnMod is { } mod ? Messages.DefaultOnModLabel(mod) : string.Empty;

    /// <summary>What the option does.</summary>
    public string DefaultOnModHint
        => DefaultOnMod is { } mod ? Messages.DefaultOnModHint(mod) : string.Empty;

    public bool DefaultOnModEnabled { get => _defaultOnModEnabled; set => Set(ref _defaultOnModEnabled, value); }

    /// <summary>Whether the optional mod is kept: it is unless the driver declined it.</summary>
    private bool IsDefaultOnModKept(ModEntry mod) =>
        mod.FileName is not { } name
        || !_settings.DeclinedMods.Contains(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>Reads from the settings what <see cref="DefaultOnModEnabled"/> should show: kept unless switching it off was asked.</summary>
    private void ShowDefaultOnMod()
    {
        // With no default-on mod the switch keeps its last value; the Has/Label/Hint properties
        // still refresh so the option hides.
        if (DefaultOnMod is { } mod)
        {
            DefaultOnModEnabled = IsDefaultOnModKept(mod);
        }
        Raise(nameof(HasDefaultOnMod));
        Raise(nameof(DefaultOnModLabel));
        Raise(nameof(DefaultOnModHint));
    }

    /// <summary>
    /// What to write to the settings' declined list, from the settings as they stand plus the dialog's answer.
    /// </summary>
    private IReadOnlyList<string> DeclinedModsAfterSave()
    {
        // With no default-on mod or no file name there is nothing to add or remove, so the saved
        // list is written back unchanged.
        if (DefaultOnMod is not { } mod || mod.FileName is not { } file)
        {
            return _settings.DeclinedMods;
        }
        // The file is removed case-insensitively first, so saving twice never lists it twice and
        // switching it back on drops every spelling of it.
        var others = _settings.DeclinedMods.Where(name => !string.Equals(name, file, StringComparison.OrdinalIgnoreCase)).ToArray();
        return DefaultOnModEnabled ? [.. others] : [.. others.Append(file)];
    }

    /// <summary>Switches each optional mod installed by default on or off, as the settings and its condition want it.</summary>
    private void ApplyDefaultOnMods(CommunityManifest manifest, LauncherEnvironment environment)
    {
        // The filter matches DefaultOnMod's, but every such mod is switched here, not only the
        // first one the dialog shows.
        foreach (var mod in manifest.Mods.Where(entry => entry is { Source: ModSource.Direct, Required: false, InstallByDefault: true }))
        {
            // A mod without InstallWhen is driven by the settings alone; the null condition also
            // picks the log wording below.
            var condition = mod.InstallWhen is null
                ? null
                : InstallCondition.Evaluate(manifest, mod, environment.Ats?.LibraryPath, _settings.ModOrder.Last, null);
            var result = OptionalModSwitch.Apply(environment.ModFolder, mod, mod.IsWantedBy(_settings.DeclinedMods, condition), _services.Processes);
            // Only a real install or removal is logged, so runs that change nothing stay quiet.
            if (result is ModSwitchResult.Enabled or ModSwitchResult.Disabled)
            {
                _services.Log.Info($"{mod.FileName}: {result} ("
                    + (condition is null ? "settings: optional mod installed by default)." : $"condition: {condition.State} {condition.Detail})."));
            }
        }
    }

    /// <summary>Whether the seasonal theme is on today.</summary>
    public bool IsSeasonOn => SeasonalThemes.IsSeasonOn(ThemeSeason.Today);

    /// <summary>Refreshes the season against the saved setting.</summary>
    public void RefreshSeason() { ThemeSeason.Instance.Refresh(SeasonalThemeSaved); Raise(nameof(IsSeasonOn)); }

    /// <summary>Whether a game instance is alive right now.</summary>
    public bool IsGameRunning() => _services.Processes.IsRunningQuick("amtrucks");

    /// <summary>Whether the departure screen takes the whole window or stays a panel over the home screen.</summary>
    public bool FullScreenDeparture { get => _fullScreenDeparture; set => Set(ref _fullScreenDeparture, value); }

    /// <summary>Whether motion may play: the driver's preference and the system's animation setting both allow it.</summary>
    public bool IsMotionAllowed => !_settings.ReduceMotion && Motion.SystemAnimationsEnabled;
    public bool ShouldPlayIntro => IsMotionAllowed && !_settings.SkipIntro && !_services.Options.NoIntro;

    /// <summary>What the settings ask for.</summary>
    public bool UseFullScreenDeparture => _settings.FullScreenDeparture;

    /// <summary>The road gag asked for at start, if any.</summary>
    public RoadGag? RoadGagAtStart => _services.Options.RoadGag;

    /// <summary>The manifest URL or path entered.</summary>
    public string ManifestLocationInput { get => _manifestLocationInput; set => Set(ref _manifestLocationInput,
        value); }

    /// <summary>Whether the options panel is shown.</summary>
    public bool IsSettingsOpen { get => _isSettingsOpen; set => Set(ref _isSettingsOpen, value); }

    /// <summary>Whether the About card is shown.</summary>
    public bool IsAboutOpen { get => _isAboutOpen; set => Set(ref _isAboutOpen, value); }

    /// <summary>Whether the Community Mods panel is shown.</summary>
    public bool IsModSheetOpen { get => _isModSheetOpen; set => Set(ref _isModSheetOpen, value); }

    /// <summary>Whether the system-checks panel is shown.</summary>
    public bool IsChecksOpen
    {
        get => _isChecksOpen;
        set
        {
            // The access refresh runs only on opening, never on closing, and only while connected;
            // its task is not awaited.
            if (Set(ref _isChecksOpen, value) && value && Community.IsConnected)
            {
                // Each time the panel is opened.
                Access.RefreshAsync();
            }
        }
    }

    public ICommand OpenChecksCommand { get; }

    /// <summary>The welcome card of the home screen, per language.</summary>
    public IReadOnlyList<HomeTip> HomeTips => TutorialScreens.HomeTips(JournalRules.BuiltIn, Tutorial.Language);

    /// <summary>The tutorial's own labels.</summary>
    public TutorialLabels NewcomerLabels => TutorialScreens.Labels(Tutorial.Language);

    /// <summary>Whether the community-news popup is open.</summary>
    public bool IsNewsPopupOpen { get => _isNewsPopupOpen; private set => Set(ref _isNewsPopupOpen, value); }

    /// <summary>The news item the popup is showing.</summary>
    public NewsItem? NewsPopup { get => _newsPopup; private set { if (Set(ref _newsPopup, value)) 
        { Raise(nameof(NewsPopupKicker)); } } }

    /// <summary>The popup's small-caps tag, answered in the launcher's language.</summary>
    public string NewsPopupKicker => Messages.NewsPopupKicker(NewsPopup?.Date);

    /// <summary>
    /// Opens the popup for the newest unacknowledged piece of news, unless there is none, and never during an
    /// automated run, except when it explicitly asks for the news overlay.
    /// </summary>
    private void OfferNewsPopup(CommunityManifest manifest)
    {
        // The news overlay request bypasses the automated-run skip, and it also ignores
        // acknowledged items so a popup can always be shown for that preview.
        var previewRequestsNews = _services.Options.OpenOverlay == "news";
        if (_services.Options.IsAutomatedRun && !previewRequestsNews)
        {
            return;
        }
        // An empty acknowledged list makes every news item eligible again, so only the overlay
        // request ever re-shows read news.
        var acknowledged = previewRequestsNews ? Array.Empty<string>() : _settings.AcknowledgedNewsPopups;
        if (NewsPopups.ToShow(manifest.News, acknowledged) is { } item)
        {
            NewsPopup = item;
            IsNewsPopupOpen = true;
        }
    }

    /// <summary>Closes the popup and records that this news has been read, so it isn't offered again.</summary>
    private void AcknowledgeNewsPopup()
    {
        IsNewsPopupOpen = false;
        // Without a loaded manifest the popup closes but nothing is recorded, so the news can come
        // back.
        if (_manifest is { } manifest)
        {
            SaveJournalSettings(_settings with
            {
                AcknowledgedNewsPopups = NewsPopups.Acknowledge(manifest.News, _settings.AcknowledgedNewsPopups),
            });
        }
    }

    /// <summary>The tutorial: first launch, and the <b>?</b> button.</summary>
    public TutorialViewModel Tutorial { get; }
    public ICommand OpenTutorialCommand { get; }
    public ICommand OpenLinkTutorialCommand { get; }

    /// <summary>Whether any other overlay is shown: the tutorial waits for the coast to be clear.</summary>
    private bool AnotherPanelOpen =>
        IsDeparting || IsSigningIn || IsSettingsOpen || IsAboutOpen || IsModSheetOpen || IsChecksOpen
        || IsNewsPopupOpen || IsSharingPromptOpen || IsConsentUpgradeOpen || IsDrivingConsentOpen
        || IsFreshStartOpen || Notes.IsOpen || Poster.IsOpen || ModOrder.IsHelpOpen
        || Journal.IsOpen || Journal.IsConsentOpen || Troubleshoot.IsOpen || Driving.IsOpen || Graphics.IsOpen
        || Rewards.IsOpen || Access.IsTermsOpen || Community.IsEraseOpen || Community.IsEventOpen
        || Community.IsEventVideoOpen || Community.IsStaffOpen
        || Update.IsRequired || Gate.Blocks;

    /// <summary>
    /// Opens the first-launch tutorial when it is due, and closes it when the game has started.
    /// </summary>
    public void TryOfferTutorial()
    {
        var inGame = IsGameRunning();
        // An open tutorial is never reopened; the only thing done to it here is closing it once
        // the game runs.
        if (Tutorial.IsOpen)
        {
            if (inGame)
            {
                // The game has taken over: the viewer closes.
                Tutorial.Dismiss();
            }
            return;
        }
        if (_manifest == null)
        {
            return;
        }
        // The tutorial is offered at most once per run, and only when the window is in front, no
        // other overlay, the intro or the game is in the way.
        if (TutorialPlan.IsDueNow(_settings.TutorialSeenVersion, _tutorialOffered, AnotherPanelOpen,
                IsWindowInFront.Invoke(), inGame, _services.Options.IsAutomatedRun, IsIntroPlaying.Invoke()))
        {
            _tutorialOffered = true;
            Tutorial.Open(0);
        }
    }

    /// <summary>Opens the viewer on a given screen, never while the game runs.</summary>
    private void OpenTutorialOnRequest(int screen)
    {
        if (!TutorialPlan.MayOpenOnRequest(IsGameRunning()))
        {
            StatusText = "Le tutoriel s'ouvre quand le jeu est fermé.";
            return;
        }
        IsAboutOpen = false;
        IsSettingsOpen = false;
        // Marking it offered stops the automatic first-launch offer from opening it again in this
        // run.
        _tutorialOffered = true;
        Tutorial.Open(screen);
    }

    /// <summary>Saves the tutorial's seen version after it closes, when it changed.</summary>
    private void OnTutorialClosed(TutorialOutcome outcome)
    {
        var updated = TutorialPlan.SeenVersionAfter(outcome, _settings.TutorialSeenVersion);
        // Settings are saved only when the seen version moved, so closing the tutorial again
        // writes nothing.
        if (updated != _settings.TutorialSeenVersion)
        {
            SaveJournalSettings(_settings with { TutorialSeenVersion = updated });
        }
    }

    /// <summary>Opens a support-site page by its relative path ("setup-steam-ats.html"), beside the manifest's <c>website</c>.</summary>
    private bool OpenSitePage(string path)
    {
        var website = _manifest?.Website;
        if (website is null)
        {
            return false;
        }
        var baseUri = website.AbsoluteUri.EndsWith('/') ? website : new Uri(website.AbsoluteUri + "/");
        return OpenLink(new Uri(baseUri, path).AbsoluteUri);
    }

    /// <summary>Whether the shared-leaderboard opt-in is open.</summary>
    public bool IsSharingPromptOpen { get => _isSharingPromptOpen; private set => Set(ref _isSharingPromptOpen, value); }

    public string SharingPromptKicker => "TON COMPTE STEAM";
    public string SharingPromptTitle => "Apparaître au classement de la communauté ?";
    public string SharingPromptText => Messages.SharingPromptText(CommunityName);
    public string SharingPromptYes => "Oui, je participe";
    public string SharingPromptNo => "Non merci";

    /// <summary>Offers the opt-in once the first look is done, when the driver is still the same one.</summary>
    private async Task OfferSharingAsync(ulong steamId, Task firstLook, bool confirmedByServer)
    {
        // Waiting for the first look means the server's view of the driver (Community.Me) is
        // loaded before the prompt decides; the driver may have signed out or changed meanwhile.
        await firstLook;
        // The SignedInId check comes after the await on purpose: a prompt for a driver who is no
        // longer signed in must not open.
        if (SharingPrompt.ShouldAsk(_settings.PreferencesOf(steamId), Community.Me?.Sharing,
                confirmedByServer && Community.IsConnected, _services.Options.IsAutomatedRun)
            && SignedInId == steamId)
        {
            IsSharingPromptOpen = true;
        }
    }

    /// <summary>Records the answer, and for a yes, switches to personalised sharing.</summary>
    private async Task AnswerSharingAsync(bool share)
    {
        // The prompt closes first so it disappears even when the answer is dropped below for a
        // signed-out or demo identity.
        IsSharingPromptOpen = false;
        // The demo identity never records an answer, so its fake SteamID never lands in the saved
        // preferences.
        if (SignedInId is not { } steamId || IsDemoIdentity)
        {
            return;
        }
        SaveJournalSettings(SharingPrompt.Answered(_settings, steamId, share));
        _services.Log.Info($"Leaderboard question answered: {(share ? "yes" : "no")}.");
        if (!share)
        {
            StatusText = "Partage désactivé : tout reste sur ce PC.";
            return;
        }
        // Keeps the journal's sharing in step.
        Journal.ShareWithCommunity = true;
        var outcome = await Community.SetSharingAsync(true, 2);
        StatusText = outcome == CommunityOutcome.Ok
            ? "Partage activé : tes livraisons vont au serveur de la communauté."
            : Journal.ShareStatus;
    }

    /// <summary>Whether the consent upgrade is open.</summary>
    public bool IsConsentUpgradeOpen { get => _isConsentUpgradeOpen; private set => Set(ref _isConsentUpgradeOpen, value); }

    public string ConsentUpgradeKicker => "TA FICHE DU CAMIONNEUR";
    public string ConsentUpgradeTitle => "Montrer ton camion sur ta fiche ?";
    public string ConsentUpgradeText => Messages.ConsentUpgradeText(CommunityName);
    public string ConsentUpgradeAccept => "Accepter";
    public string ConsentUpgradeRefuse => "Refuser";

    /// <summary>
    /// Offers the consent upgrade once per run, when no other sharing prompt is open and the server says it's due.
    /// </summary>
    private void OfferConsentUpgrade()
    {
        // _consentUpgradeOffered limits the offer to once per run, even if it is refused, and the
        // open-prompt checks keep the two sharing questions from stacking.
        if (!_consentUpgradeOffered && !IsSharingPromptOpen && !IsConsentUpgradeOpen
            && SignedInId is { } steamId && !IsDemoIdentity && Community.Me is { } me
            && ConsentUpgradePrompt.ShouldAsk(_settings.PreferencesOf(steamId),
                me.SharingConsentVersion, Community.IsConnected, _services.Options.IsAutomatedRun))
        {
            _consentUpgradeOffered = true;
            IsConsentUpgradeOpen = true;
        }
    }
}
