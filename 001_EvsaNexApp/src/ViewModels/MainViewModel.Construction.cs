/*
 * Holds the launcher's main screen state. The constructor takes the shared services, builds every
 * child view model and wires their events to each other and to this class, so a change in one
 * panel refreshes the bound properties and Play's availability elsewhere. Children read shared
 * state through lambdas such as () => _settings, () => _manifest and () => _manifestLocation, so
 * they see the current value on each call rather than one captured at construction. Every settings
 * change made through these wirings goes through SaveJournalSettings, which replaces _settings and
 * persists it. Three timers start in the constructor, and the guide timer starts only on gated
 * runs.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.App.Services;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Telemetry;
using EvsaNex.Core.Troubleshoot;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// L'état d'écran de notre lanceur.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private const string LocalManifestFileName = "manifest.json";

    public const ulong DemoSteamId = 76561190000000042UL;
    private const string DemoPersona = "Camionneur Démo";

    private readonly LauncherServices _services;
    /// <summary>
    /// Built over services.Config and handed to Driving, which records profile edits through it.
    /// </summary>
    private readonly PendingProfileChanges _profileChanges;
    /// <summary>
    /// No interval is set here; each tick runs SafeRefreshAsync.
    /// </summary>
    private readonly DispatcherTimer _refreshTimer = new();
    /// <summary>
    /// Each tick, at WorkshopWatchInterval, runs RefreshWorkshopStateAsync. It is not started in
    /// the constructor.
    /// </summary>
    private readonly DispatcherTimer _workshopTimer = new() { Interval = WorkshopWatchInterval };
    /// <summary>
    /// Started in the constructor, so AgeServers runs every 5 seconds for the whole life of the
    /// view model.
    /// </summary>
    private readonly DispatcherTimer _ageTimer = new() { Interval = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Started in the constructor; every 20 minutes it runs PickUpNewContentAsync.
    /// </summary>
    private readonly DispatcherTimer _contentTimer = new() { Interval = TimeSpan.FromMinutes(20) };
    /// <summary>
    /// Used as a one-shot delay: its tick handler stops it first, so Guide.Refresh runs once, about
    /// 700 ms after a gated start.
    /// </summary>
    private readonly DispatcherTimer _guideTimer = new() { Interval = TimeSpan.FromMilliseconds(700) };
    private readonly Dictionary<string, CheckStatus> _previousStatuses = new();

    public AudioViewModel Audio { get; }
    /// <summary>
    /// Null until a manifest is loaded. Several command CanExecute checks and the guide test read
    /// it, so those stay disabled or false while it is null.
    /// </summary>
    private CommunityManifest? _manifest;
    private LauncherEnvironment? _environment;
    private CancellationTokenSource? _departure;
    private string? _manifestLocation;
    private string? _manifestError;
    private string? _manifestNotice;
    private string? _departureSearchId;
    private string? _departurePasswordHint;
    /// <summary>
    /// Starts as the branding name. Rankings reads it through a lambda, so a later change shows
    /// without rebuilding Rankings.
    /// </summary>
    private string _communityName = EvsaNex.Core.Branding.Name;
    /// <summary>
    /// Replaced as a whole record (with-expressions) by SaveJournalSettings, never edited in place,
    /// so lambdas returning it always see the last saved value.
    /// </summary>
    private AppSettings _settings = new();
    private ImageSource? _avatar;
    private bool _isChecking;
    private bool _backupsMovedOut;
    private bool _retiredRadioLooked;
    private bool _isRefreshingServers;
    private bool _isSigningIn;
    private string? _signInError;
    /// <summary>
    /// The pending sign-in's token source. CancelSignInCommand cancels it with a null check, so
    /// cancelling with no sign-in running does nothing.
    /// </summary>
    private CancellationTokenSource? _signIn;
    private string _statusText = string.Empty;
    private string _lastServerRefresh = string.Empty;
    private string _manifestLocationInput = string.Empty;
    private bool _overrideChecks;
    private bool _autoRefresh = true;
    private bool _seasonalTheme = true;
    private bool _skipIntro;
    private bool _alignConvoyAtDeparture = true;
    private bool _reduceMotion;
    private bool _defaultOnModEnabled = true;
    private bool _fullScreenDeparture;
    private bool _isWindowVisible = true;
    private bool _isSettingsOpen;
    private bool _isAboutOpen;
    private bool _isModSheetOpen;
    private bool _isChecksOpen;
    private bool _isNewsPopupOpen;
    private bool _isSharingPromptOpen;
    private bool _isConsentUpgradeOpen;
    private bool _consentUpgradeOffered;
    private bool _isDrivingConsentOpen;
    private bool _drivingConsentOffered;
    private bool _isFreshStartOpen;
    private bool _freshStartOffered;
    private NewsItem? _newsPopup;
    private bool _isDeparting;
    private bool _departureIdCopied;
    private bool _isInstallingMod;
    private ICommand? _playCommand;
    private bool _tutorialOffered;
    private bool _isOverlayWatching;
    private CommunityContent? _lastContent;
    private CommunityContentClient? _communityContent;
    private Uri? _signInLink;
    private string? _signInLinkNote;
    private string? _signInDiagnostic;
    private ICommand? _cancelSignInCommand;
    private ICommand? _signOutCommand;

    public MainViewModel(LauncherServices services)
    {
        _services = services;
        // The pending profile changes share the services' configuration and live as long as this
        // view model.
        _profileChanges = new PendingProfileChanges(services.Config);

        // Passing Report as onError routes a failure thrown by the command's handler to Report.
        ReloadCommand = new RelayCommand(LoadAsync, onError: Report);
        RefreshChecksCommand = new RelayCommand(RunChecksAsync, () => _manifest is not null, onError: Report);
        // Disabled while a refresh is running, as well as before a manifest exists, so the button
        // cannot start a second refresh on top of the first.
        RefreshServersCommand = new RelayCommand(
            RefreshServersAsync,
            () => _manifest is not null && !_isRefreshingServers,
            onError: Report);
        // Play needs the game to be playable, no manifest error, and no required update, even
        // with the checks overridden. All three are re-read each time CanExecute is evaluated.
        PlayCommand = new RelayCommand(
            PlayAsync,
            () => CanPlay && string.IsNullOrEmpty(ManifestError) && !Update.IsRequired,
            onError: Report);
        EndDepartureCommand = new RelayCommand(EndDeparture);
        // The panel commands only set their open flag; the bound views react to the property
        // change.
        OpenSettingsCommand = new RelayCommand(() => IsSettingsOpen = true);
        OpenAboutCommand = new RelayCommand(() => IsAboutOpen = true);
        OpenModSheetCommand = new RelayCommand(() => IsModSheetOpen = true);
        OpenChecksCommand = new RelayCommand(() => IsChecksOpen = true);
        AcknowledgeNewsPopupCommand = new RelayCommand(AcknowledgeNewsPopup);
        // Each yes/no pair calls one answer method with true or false, so both buttons share one
        // code path.
        AcceptSharingCommand = new RelayCommand(() => AnswerSharingAsync(true), onError: Report);
        DeclineSharingCommand = new RelayCommand(() => AnswerSharingAsync(false), onError: Report);
        AcceptConsentUpgradeCommand = new RelayCommand(() => AnswerConsentUpgradeAsync(true), onError: Report);
        RefuseConsentUpgradeCommand = new RelayCommand(() => AnswerConsentUpgradeAsync(false), onError: Report);
        AcceptDrivingConsentCommand = new RelayCommand(() => AnswerDrivingConsentAsync(true), onError: Report);
        RefuseDrivingConsentCommand = new RelayCommand(() => AnswerDrivingConsentAsync(false), onError: Report);
        FreshStartYesCommand = new RelayCommand(() => AnswerFreshStartAsync(true), onError: Report);
        FreshStartNoCommand = new RelayCommand(() => AnswerFreshStartAsync(false), onError: Report);
        ShowModSheetCommand = new RelayCommand(() => IsModSheetOpen = true);
        // Closes whichever overlay is on top, as CloseTopOverlay decides.
        CloseOverlayCommand = new RelayCommand(CloseTopOverlay);

        SaveSettingsCommand = new RelayCommand(SaveSettingsAsync, onError: Report);
        OpenLogsCommand = new RelayCommand(() => OpenLink(_services.Paths.LogFolder));
        BrowseManifestCommand = new RelayCommand(BrowseManifest);

        // The null-forgiving accesses rely on CanExecute: the command is disabled while the
        // manifest or the link is null, so Execute should not reach a null there.
        OpenWebsiteCommand = new RelayCommand(() => OpenLink(_manifest!.Website!.AbsoluteUri), () => _manifest?.Website is not null);
        OpenDiscordCommand = new RelayCommand(() => OpenLink(_manifest!.Discord!.AbsoluteUri), () => _manifest?.Discord is not null);
        OpenRulesCommand = new RelayCommand(() => OpenLink(_manifest!.Rules!.AbsoluteUri), () => _manifest?.Rules is not null);

        SubscribeCollectionCommand = new RelayCommand(SubscribeToCollection, () => HasCollection);
        // Disabled while a sign-in is in progress, so two sign-in flows cannot overlap.
        SignInCommand = new RelayCommand(BeginSignInAsync, () => !IsSigningIn, onError: Report);
        CancelSignInCommand = new RelayCommand(() => _signIn?.Cancel());
        // CanSignOut decides availability; SignOut also runs when the server reports the account
        // erased.
        SignOutCommand = new RelayCommand(SignOut, CanSignOut);

        // The async lambda awaits inside the tick handler; SafeRefreshAsync handles the refresh
        // for the timer.
        _refreshTimer.Tick += async (_, _) => await SafeRefreshAsync();
        _ageTimer.Tick += (_, _) => AgeServers();
        _ageTimer.Start();
        _contentTimer.Tick += async (_, _) => await PickUpNewContentAsync();
        _contentTimer.Start();
        _workshopTimer.Tick += async (_, _) => await RefreshWorkshopStateAsync();
        // A change in whether an app update is required re-evaluates Play, whose CanExecute tests
        // Update.IsRequired.
        _services.Update.RequirementChanged += RaisePlayState;
        // Community receives a getter and a saver for settings instead of a copy, so its saves
        // replace _settings here as well.
        Community = new CommunityViewModel(
            services,
            () => _settings,
            SaveJournalSettings);
        Community.ConvoysUpdated += RaiseEvent;
        // The driver card is opened fire-and-forget; the discarded task is not awaited.
        Community.DriverCardRequested += publicId => _ = Community.OpenDriverAsync(publicId);
        Community.StatusUpdated += RaisePlayState;
        // Handlers run in subscription order when Me changes: consent upgrade offer, driving
        // consent offer, then the account properties.
        Community.MeChanged += OfferConsentUpgrade;
        Community.MeChanged += OfferDrivingConsent;
        Community.RankingChanged += OfferFreshStart;
        Community.MeChanged += RaiseAccount;
        // When the server reports the account erased, the launcher signs out locally.
        Community.ErasedOnServer += SignOut;
        // Access reads the manifest through a getter, so it sees the one loaded at the time it
        // asks.
        Access = new AccessViewModel(
            services,
            Community,
            () => _manifest,
            SignInAgain);
        // The fourth argument says whether a mod set holds members-only fixes: false with no
        // manifest; otherwise true when any fix's mod is members-only for the manifest's API
        // address.
        ModUpdate = new ModUpdateViewModel(
            InstallModAsync,
            RunChecksAsync,
            IsGameRunning,
            set => _manifest is { } manifest
                && set.Fixes.Any(fix => ModAccess.IsMembersOnly(fix.Mod, manifest.ApiUrl)),
            () => Access.IsAllowed);
        // Access changes are forwarded to ModUpdate, which may be waiting on them.
        Access.Changed += ModUpdate.AccessChanged;
        OptionalModsPanel = new OptionalModsViewModel(
            () => _manifest,
            () => Access.View,
            () => _environment?.ModFolder,
            InstallModAsync);
        // Each time access is applied, the optional mods list is rebuilt in the background; the
        // task is discarded.
        Access.Applied += () => _ = OptionalModsPanel.RefreshAsync();
        // Only a change to IsLocked reaches the access card, which rereads the access more often
        // while an update waits for it; every other ModUpdate property change is ignored here.
        ModUpdate.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ModUpdateViewModel.IsLocked))
                Access.WaitsForUpdate(ModUpdate.IsLocked);
        };
        // The journal gets ModUpdate.IsWaiting as a getter, read whenever the journal asks.
        Journal = new JournalViewModel(
            services,
            () => _settings,
            SaveJournalSettings,
            SignInAgain,
            Community,
            () => ModUpdate.IsWaiting);
        Rankings = new RankingsViewModel(
            Journal,
            Community,
            () => _settings,
            () => _communityName);
        Journal.OpenRankingsRequested += () => Rankings.Open();
        // The device mark is computed once, from the device id read at construction, and kept by
        // Rewards.
        Rewards = new RewardsViewModel(
            services,
            Community,
            PlayClock.DeviceMark(DeviceId.Read()));
        // Each live telemetry read from the journal is passed on to Rewards with its time.
        Journal.LiveRead += (at, snapshot) => Rewards.OnTelemetry(at, snapshot);
        // The fines of the profile played last are read at the moment Rewards asks, not captured
        // once.
        Rewards.PlayedFines = () => Journal.PlayedFines;
        Journal.DrivingConsentRequested += AskDrivingConsent;
        Community.EventShareRequested += OnEventShareRequested;
        // The overlay gets its own store over the service paths, a server reader, a server watcher
        // and the beep player's Play method as its sound.
        Overlay = new OverlayViewModel(
            new OverlayStore(services.Paths),
            Journal,
            Rewards,
            ReadServerForOverlay,
            WatchServersForOverlay,
            new BeepPlayer(services.Log).Play);
        // The ranking's own change delay wins, as in RankingAdvice; the journal's default otherwise.
        Journal.FinesTurnedOff += () => Overlay.ShowFinesOff(
            Community.Ranking?.ChangeDelayHours ?? JournalRules.BuiltIn.Rankings.ChangeDelayHours);
        Journal.FinesTurnedOn += Overlay.ClearFinesNotice;
        // The profiles left with fines off are set back on, and the rankings say so. Appends the
        // amended names after a dash only when there is at least one, so an empty list yields just
        // the message.
        Journal.GameClosedWithFinesOff += amended =>
        {
            // The task turning fines back on is not awaited; the rankings notice below is sent at
            // once.
            _ = TurnFinesBackOnAsync(amended);
            string names = string.Join(", ", amended);
            Community.NotifyRankings(
                Messages.FinesTurnedOffByGame(Tutorial.Language)
                + (names.Length == 0 ? string.Empty : " — " + names));
        };
        // Tracks the last connection state so the profile consent is offered only when the state
        // flips, not on every Community property change. Connected means an API session, or a
        // journal that writes (its consent given) for a known identity.
        bool wasConnected = false;
        Community.PropertyChanged += (_, e) =>
        {
            bool now = Community.HasApi || (Journal.HasConsent && Journal.HasIdentity);
            // Returns early when nothing changed, so a burst of Community notifications triggers
            // at most one OfferConsentUpgrade per transition.
            if (now == wasConnected)
                return;
            wasConnected = now;
            OfferConsentUpgrade();
        };
        // Audio reads and saves settings through the same getter and saver as the other panels.
        Audio = new AudioViewModel(services, () => _settings, SaveJournalSettings);
        // Only IsRequired matters here; other update property changes do not touch Play.
        _services.Update.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(UpdateViewModel.IsRequired))
                RaisePlayState();
        };
        // A second ModUpdate handler: an install at work holds Play back, so its start and end
        // change both whether play is allowed and the readiness state.
        ModUpdate.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ModUpdateViewModel.IsWorking))
                RaisePlayState();
        };
        // Both getters are read when Driving calls them. The null-forgiving operators assume a
        // ranking and a shifter type exist by then.
        Driving = new DrivingViewModel(
            services,
            _profileChanges,
            () => _settings,
            SaveJournalSettings,
            () => Community.Ranking!,
            () => Journal.LogbookState.Shifter?.Type!);
        // When the GPU sample option parses to a GPU, a sample detector replaces the Windows one;
        // when it does not parse, the real detector is used.
        GpuInfo? testGpu = SampleGpus.Parse(services.Options.GpuSample);
        IGpuDetector gpus = testGpu is null ? new WindowsGpuDetector() : new SampleGpuDetector(testGpu);
        Graphics = new GraphicsViewModel(
            services,
            () => _settings,
            SaveJournalSettings,
            gpus,
            services.Options.FpsSample);
        // The renderer and scale show among the checks, so they are read again after a change.
        Graphics.RendererChanged += () => _ = RunChecksAsync();
        // Both readers ask for the manifest location on each read, so a manifest moved later is
        // followed.
        Notes = new NotesReaderViewModel(services, () => _manifestLocation);
        Poster = new PosterReaderViewModel(services, () => _manifestLocation);
        // Troubleshoot builds its context through TroubleshootContextNow and sends named actions
        // back to RunTroubleshootAction.
        Troubleshoot = new TroubleshootViewModel(services, TroubleshootContextNow, RunTroubleshootAction);
        // Once the user has seen the notice, it is cleared; the log it came from stays looked at,
        // so the same crash is not reported again. A missing Troubleshoot section is replaced by a
        // default one first.
        Troubleshoot.NoticeSeen += () => SaveJournalSettings(_settings with
        {
            Troubleshoot = (_settings.Troubleshoot ?? new TroubleshootSettings()) with
            {
                Notice = null,
            },
        });
        // The tutorial starts in French; a language change later flows through the handler below.
        Tutorial = new TutorialViewModel(OpenSitePage, TutorialLanguage.French);
        // Reports whether any other overlay is open, so Community can avoid stacking its own
        // panels on top of the tutorial, readers, troubleshoot view, mod-order help or driving
        // presets.
        Community.OtherOverlayOpen = () => Tutorial.IsOpen || Notes.IsOpen || Poster.IsOpen || Troubleshoot.IsOpen
            || ModOrder.IsHelpOpen || Driving.IsOpen;
        Tutorial.Closed += OnTutorialClosed;
        // A language change re-raises the localized properties, saves the language when it
        // differs, and lets the gate and guide re-localize.
        Tutorial.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(TutorialViewModel.Language))
            {
                OnPropertyChanged(nameof(InGameSteps));
                OnPropertyChanged(nameof(InGameKicker));
                OnPropertyChanged(nameof(GiftTitle));
                OnPropertyChanged(nameof(GiftLine));
                // The choice is kept for the next start and for the screens that read the settings.
                bool english = Tutorial.Language == TutorialLanguage.English;
                // Saves only when the stored language disagrees with the choice. For example, with
                // "fr-CA" stored and English chosen, "en" is written; choosing French again writes
                // nothing.
                if (Messages.IsEnglish(_settings.Language) != english)
                {
                    SaveJournalSettings(_settings with { Language = english ? "en" : "fr-CA" });
                }
                Gate.LanguageChanged();
                Guide.LanguageChanged();
            }
        };
        // Opens the tutorial on its first screen.
        OpenTutorialCommand = new RelayCommand(() => OpenTutorialOnRequest(0));
        // Opens on the screen that links Discord, the community's invite.
        OpenLinkTutorialCommand = new RelayCommand(() => OpenTutorialOnRequest(
            Math.Max(0, Tutorial.Screens.Select(screen => screen.Id).ToList().IndexOf("lier-discord"))));

        // Computed once from the start arguments; it decides the gate's mode and whether the guide
        // timer starts.
        bool gated = StartGate.AppliesToRun(services.Options.Arguments);
        Gate = new StartGateViewModel(
            Community,
            Access,
            () => Tutorial.Language,
            () => SignedInName,
            gated);
        // A change in what the gate blocks re-evaluates Play.
        Gate.BlocksChanged += RaisePlayState;

        // The guide reads facts and the saved progress through callbacks, and each step it reports
        // is saved into the settings at once.
        Guide = new JoinGuideViewModel(
            GuideFacts,
            () => Tutorial.Language,
            GuideMayShow,
            () => _settings.JoinGuideProgress,
            step => SaveJournalSettings(_settings with { JoinGuideProgress = step }));
        _guideTimer.Tick += (_, _) =>
        {
            _guideTimer.Stop();
            Guide.Refresh();
        };
        if (gated)
            _guideTimer.Start();

        // When the tutorial closes, the three prompts it may have held back are offered in this
        // order: consent upgrade, driving consent, fresh start.
        Tutorial.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(TutorialViewModel.IsOpen) && !Tutorial.IsOpen)
            {
                OfferConsentUpgrade();
                OfferDrivingConsent();
                OfferFreshStart();
            }
        };
        // Rewards changes are mapped to the gift tile properties that derive from them.
        Rewards.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(RewardsViewModel.IsAvailable))
                OnPropertyChanged(nameof(ShowsGiftTile));
            if (e.PropertyName == nameof(RewardsViewModel.Me)
                || e.PropertyName == nameof(RewardsViewModel.IsChipReady))
            {
                OnPropertyChanged(nameof(GiftState));
                OnPropertyChanged(nameof(IsGiftReady));
                OnPropertyChanged(nameof(GiftLine));
            }
        };
        // HasApi feeds GiftState, so its change refreshes the tile's visibility and readiness.
        Community.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CommunityViewModel.HasApi))
            {
                OnPropertyChanged(nameof(ShowsGiftTile));
                OnPropertyChanged(nameof(GiftState));
                OnPropertyChanged(nameof(IsGiftReady));
            }
        };
    }

    public StartGateViewModel Gate { get; }
    public JoinGuideViewModel Guide { get; }

    /// <summary>
    /// Computed from the tutorial language on each read; the language handler raises the change.
    /// </summary>
    public IReadOnlyList<string> InGameSteps =>
        JoinGuide.InGameSteps(Tutorial.Language);

    public string InGameKicker =>
        JoinGuide.InGameKicker(Tutorial.Language);

    /// <summary>
    /// The first argument is true when an API session exists or Rewards already knows Me;
    /// GiftTile.State combines it with Me and chip readiness.
    /// </summary>
    public GiftTileState GiftState => GiftTile.State(
        Community.HasApi || Rewards.Me is not null,
        Rewards.Me,
        Rewards.IsChipReady);

    public bool ShowsGiftTile => GiftState != GiftTileState.Hidden;
    public bool IsGiftReady => GiftState == GiftTileState.Ready;
    public string GiftTitle => GiftTile.Title(Tutorial.Language);

    /// <summary>
    /// Me is passed only when rewards are both available and consented; otherwise null, so the line
    /// is built without the driver.
    /// </summary>
    public string GiftLine => GiftTile.Line(
        Rewards.IsAvailable && Rewards.HasConsent ? Rewards.Me : null,
        Rewards.IsHalloween,
        Rewards.IsChipReady,
        Tutorial.Language);

    /// <summary>
    /// Driving is true only with a manifest, at least one check and no check running. Workshop
    /// items not yet installed are counted and passed with the saved progress.
    /// </summary>
    private JoinGuideFacts GuideFacts()
    {
        bool driving = _manifest is not null && Checks.Count > 0 && !IsChecking;

        var checks = new List<CheckItem>();
        checks.AddRange(Checks.Select(check => check.Item));

        return JoinGuide.FactsFrom(
            driving,
            checks,
            WorkshopItems.Count(item => !item.IsInstalled),
            _settings.JoinGuideProgress);
    }

    /// <summary>
    /// All five conditions must hold: a gated run, a loaded manifest, at least one server, the
    /// tutorial closed and no other panel open.
    /// </summary>
    private bool GuideMayShow() =>
        StartGate.AppliesToRun(_services.Options.Arguments)
        && _manifest is not null
        && Servers.Count > 0
        && !Tutorial.IsOpen
        && !AnotherPanelOpen;

    public TroubleshootViewModel Troubleshoot { get; }

    /// <summary>
    /// The manifest's mods are replaced by the active mod set's mods when one exists, else kept;
    /// with no manifest, null is passed.
    /// </summary>
    private TroubleshootContext TroubleshootContextNow()
    {
        CommunityManifest? manifest = _manifest is null
            ? null
            : _manifest with { Mods = ActiveModSet?.Mods ?? _manifest.Mods };
        return new TroubleshootContext(
            _environment?.AtsDocumentsPath,
            _environment?.Ats?.InstallPath,
            manifest,
            Version,
            _settings.Language);
    }

    /// <summary>
    /// Action names other than the three below do nothing. Two of them close the troubleshoot panel
    /// first, so the checks or the mod-order help are not hidden under it.
    /// </summary>
    private void RunTroubleshootAction(string action)
    {
        switch (action)
        {
            case "recheck":
                Troubleshoot.IsOpen = false;
                _ = RunChecksAsync();
                break;
            case "openSteamGame":
                OpenLink(AtsConstants.GameLibraryPageUri);
                break;
            case "modOrderHelp":
                Troubleshoot.IsOpen = false;
                ModOrder.IsHelpOpen = true;
                break;
        }
    }

    /// <summary>
    /// Refresh returns the same instance when nothing changed; the method then stops early, so no
    /// save and no notice update happen.
    /// </summary>
    private void LookAtTroubleshoot(string documentsFolder)
    {
        TroubleshootSettings? before = _settings.Troubleshoot;
        TroubleshootSettings after = TroubleshootWatch.Refresh(
            before,
            documentsFolder,
            () => _services.Processes.IsRunningQuick("amtrucks"),
            TimeProvider.System);
        if (ReferenceEquals(before, after))
            return;

        SaveJournalSettings(_settings with { Troubleshoot = after });
        Troubleshoot.SetNotice(after.Notice);
        TroubleshootNotice? found = after.Notice;
        if (found is not null)
        {
            _services.Log.Info("Troubleshooting: the last game ended with a " + found.Kind + ".");
            // The window counts as visible only when it is shown and no departure, sign-in, panel,
            // reader or help view is open.
            bool visible = _isWindowVisible
                && !IsDeparting
                && !IsSigningIn
                && !IsSettingsOpen
                && !IsAboutOpen
                && !IsModSheetOpen
                && !IsChecksOpen
                && !IsNewsPopupOpen
                && !Notes.IsOpen
                && !Poster.IsOpen
                && !ModOrder.IsHelpOpen
                && !Journal.IsOpen
                && !Troubleshoot.IsOpen;
            // Only a crash is shown unasked, and only when visible; other kinds are logged and
            // kept as a notice.
            if (found.IsCrash && visible)
                Troubleshoot.ShowAsync();
        }
    }

    public ModUpdateViewModel ModUpdate { get; }
    public AccessViewModel Access { get; }
    public OptionalModsViewModel OptionalModsPanel { get; }
    public DrivingViewModel Driving { get; }
    public GraphicsViewModel Graphics { get; }
    public NotesReaderViewModel Notes { get; }
    public PosterReaderViewModel Poster { get; }
    public JournalViewModel Journal { get; }
    public RankingsViewModel Rankings { get; }
    public CommunityViewModel Community { get; }
    public RewardsViewModel Rewards { get; }
    public OverlayViewModel Overlay { get; }

    public string OverlayAtStart => _services.Options.Overlay;
    public string OverlayPageAtStart => _services.Options.OverlayPage;
    public bool OverlayBackdrop => _services.Options.OverlayBackdrop;

    /// <summary>
    /// Memory is updated before the save, so if Save throws, _settings already holds the new
    /// record.
    /// </summary>
    private void SaveJournalSettings(AppSettings settings)
    {
        _settings = settings;
        _services.Settings.Save(_settings);
    }

    public RelayCommand ReloadCommand { get; }
    public RelayCommand RefreshChecksCommand { get; }
    public RelayCommand RefreshServersCommand { get; }
    public ICommand PlayCommand { get; }
    public ICommand EndDepartureCommand { get; }
    public ICommand OpenSettingsCommand { get; }
    public ICommand OpenAboutCommand { get; }
    public ICommand OpenModSheetCommand { get; }
    public ICommand ShowModSheetCommand { get; }
    public ICommand CloseOverlayCommand { get; }
    public ICommand AcknowledgeNewsPopupCommand { get; }
    public ICommand AcceptSharingCommand { get; }
    public ICommand DeclineSharingCommand { get; }
    public ICommand AcceptConsentUpgradeCommand { get; }
    public ICommand RefuseConsentUpgradeCommand { get; }
    public ICommand SaveSettingsCommand { get; }
    public ICommand OpenLogsCommand { get; }
    public ICommand BrowseManifestCommand { get; }
    public ICommand OpenWebsiteCommand { get; }
    public ICommand OpenDiscordCommand { get; }
    public ICommand OpenRulesCommand { get; }

    public bool HasWebsite => _manifest?.Website is not null;

    public string WebsiteName
    {
        get
        {
            Uri? website = _manifest?.Website;
            if (website is null)
                return string.Empty;
            return website.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase)
                ? website.Host.Substring(4)
                : website.Host;
        }
    }

    public bool HasDiscord => _manifest?.Discord is not null;

    public string DiscordText => Messages.DiscordLine(_manifest?.DiscordText);

    public string DiscordAddress
    {
        get
        {
            Uri? discord = _manifest?.Discord;
            if (discord is null)
                return string.Empty;
            // Host plus path without the trailing slash: host "h.example" with path "/invite/"
            // gives "h.example/invite".
            return discord.Host + discord.AbsolutePath.TrimEnd('/');
        }
    }

    /// <summary>
    /// A streamers page wins over Discord; with neither, the user is told to write to an
    /// administrator.
    /// </summary>
    public string ContactHint =>
        _manifest?.StreamersPage is not null
            ? "Inscris-toi sur le site"
            : HasDiscord
                ? "Écris-nous sur Discord"
                : "Écris à un administrateur";

    public bool CanSignUpAsStreamer => _manifest?.StreamersPage is not null;

    public ModOrderViewModel ModOrder { get; } = new();
    public ObservableCollection<CheckItemViewModel> Checks { get; } = new();
    public ObservableCollection<ServerViewModel> Servers { get; } = new();
    public ObservableCollection<WorkshopItemViewModel> WorkshopItems { get; } = new();
    public ObservableCollection<CreatorViewModel> Creators { get; } = new();
    public ObservableCollection<NewsItem> News { get; } = new();
    public ObservableCollection<LabelledValue> Detection { get; } = new();
    /// <summary>Useful distant pages of the menu, to be opened in the default software.</summary>
    public ObservableCollection<LinkRow> WebsitePages { get; } = new();
    public string StreamersNote { get; private set; } = string.Empty;

    /// <summary>Placeholder widths for the checks skeleton.</summary>
    public IReadOnlyList<double> CheckSkeleton { get; } = [230, 190, 250, 170];

    /// <summary>
    /// Default is true only when an application, a main window and its active state all exist; the
    /// property can be replaced.
    /// </summary>
    public Func<bool> IsWindowInFront { get; set; } = () => System.Windows.Application.Current?.MainWindow?.IsActive == true;

    /// <summary>Replaced by the window that plays the intro; false until then.</summary>
    public Func<bool> IsIntroPlaying { get; set; } = () => false;

    private readonly List<CreatorViewModel> _streamerCards = new();
    private string _eventChipShown = string.Empty;
}
