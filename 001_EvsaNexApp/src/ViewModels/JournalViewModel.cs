/*
 * Backs the Logbook window. A one-second dispatcher tick reads the live telemetry block and the
 * new lines of the plugin's event log, applies them to the Logbook in _logbook, and saves it to
 * the account's JournalStore at most every 20 seconds when something changed. On their own slower
 * cadences the tick also reads the latest game save for money and company, watches game runs and
 * the fines setting, and, when the player agreed, sends reports to the community server with a
 * back-off after failures. Refresh rebuilds lists only when a signature of the journal changes,
 * and a quarter-second background timer feeds the duty clock between ticks. SetIdentity must run
 * first: it picks the account's store and calls Start, which loads the file or a sample and starts
 * both timers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Api;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.IO;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Settings;
using EvsaNex.Core.Community.Rankings;
using Messages = EvsaNex.Core.Localization.Messages;
using EvsaNex.Core.Saves;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The Logbook tab: the journal that tells, for the driver and for the community,
/// how they drive (their permit points, their record, their money).
///
/// Off by default: nothing reaches the server unless the player allowed the information sharing.
/// The file stays on this PC until then.
/// </summary>
public sealed partial class JournalViewModel : ObservableObject
{
    /// <summary>
    /// Must equal the number of entries in Tabs (eight here), because the next and previous tab
    /// commands wrap with modulo this count.
    /// </summary>
    public const int TabCount = 8;
    /// <summary>
    /// Caps the offences list in FillLists: only the newest sixty offences are turned into rows.
    /// </summary>
    private const int RowsShown = 60;

    /// <summary>
    /// Tab indexes; each JournalTab in Tabs is built with one of these, and the Tab setter marks as
    /// selected the entry whose list position equals the value.
    /// </summary>
    public const int DayTab = 0;
    public const int TripsTab = 1;
    public const int FinancesTab = 2;
    public const int BalanceTab = 3;
    public const int PermitTab = 4;
    public const int RouteTab = 5;
    public const int CompanyTab = 6;
    public const int BoardTab = 7;

    /// <summary>
    /// Cadences of the journal. Tick runs every second and does each slower job only once enough
    /// time has passed since that job's stamp field: saves are read every 30 s, game runs every 5
    /// s, positions sent every 10 s, corrections and driving data every 10 min. A failed share
    /// waits 2 or 10 min depending on the outcome, and a locked logbook file is retried from 30 s,
    /// doubling up to 10 min.
    /// </summary>
    private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan SaveEvery = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan LookAtSavesEvery = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan LookAtGameRunEvery = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan SendPositionEvery = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan ShareRetryOffline = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan ShareRetryRefused = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan AskCorrectionsEvery = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan SendDrivingEvery = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan FirstLockedLogbookRetry = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan LastLockedLogbookRetry = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan DutyEvery = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan LookAtProfilesEvery = TimeSpan.FromSeconds(10);

    /// <summary>What changes with every live reading, raised without redrawing the whole page.</summary>
    private static readonly string[] LiveProperties =
    {
        nameof(IsLive), nameof(CurrentLive), nameof(HasJob), nameof(LiveTitle), nameof(LiveDetail), nameof(HasData),
        nameof(HasRoute), nameof(RouteFrom), nameof(RouteFromCompany), nameof(RouteTo), nameof(RouteToCompany),
        nameof(RouteCargo), nameof(RouteIncome), nameof(RouteEta), nameof(RouteProgress), nameof(RemainingKm),
        nameof(SpeedText), nameof(SpeedLimitText), nameof(IsOverLimit), nameof(GameClock), nameof(TruckName),
        nameof(Odometer), nameof(FuelText), nameof(FuelRange), nameof(FuelConsumption), nameof(RestStop), nameof(Lamps),
        nameof(HoursFraction), nameof(HoursRemaining), nameof(HoursLine), nameof(HoursLevel), nameof(EntrySummary),
        nameof(StripRouteTitle), nameof(StripRouteLine), nameof(StripIsAlert), nameof(DriverMineLine),
    };

    /// <summary>
    /// Injected services (paths, options, logger, process checks); the journal never builds them
    /// itself.
    /// </summary>
    private readonly LauncherServices _services;
    private readonly Action _requestSignIn;
    private readonly Func<bool> _isModUpdateWaiting;
    /// <summary>
    /// The account's file store; null while signed out, in sample mode or before consent, and Flush
    /// and Erase do nothing then.
    /// </summary>
    private JournalStore? _store;
    /// <summary>
    /// Reader of the plugin's telemetry folder; replaced in SetIdentity so each account starts with
    /// a fresh reader.
    /// </summary>
    private TelemetryLogReader _log;
    /// <summary>
    /// The signed-in Steam account; null means nobody, and every per-account preference read goes
    /// through it.
    /// </summary>
    private ulong? _steamId;

    private readonly Func<AppSettings> _getSettings;
    private readonly Action<AppSettings> _saveSettings;
    /// <summary>
    /// Holds consent decisions the server has not confirmed yet; built on the same settings getter
    /// and saver, so queued decisions live in the app settings.
    /// </summary>
    private readonly PendingConsents _pendingConsents;
    /// <summary>
    /// The last failure kind logged while sending consents, so repeated failures of the same kind
    /// log one line.
    /// </summary>
    private CommunityOutcome? _lastConsentFailure;
    private Logbook _logbook;
    /// <summary>
    /// The latest accepted live reading; null when no game block was read or the guard refused it.
    /// </summary>
    private TelemetrySnapshot? _live;
    private LauncherEnvironment? _environment;
    private CommunityManifest? _manifest;

    private readonly DispatcherTimer _timer = new() { Interval = TickInterval };
    private readonly GameRunWatch _gameRuns = new();
    private readonly ConfigWriteWatch _configWrites = new();
    /// <summary>
    /// Sharing is not attempted before this instant; PauseSharing pushes it forward and consent
    /// changes reset it to MinValue so the next tick tries at once.
    /// </summary>
    private DateTimeOffset _shareNotBefore = DateTimeOffset.MinValue;
    /// <summary>
    /// Set while ShareAsync runs, so overlapping ticks never start a second send while the first
    /// awaits the server.
    /// </summary>
    private bool _isSharing;
    /// <summary>
    /// Whether the server has been told sharing is on since the last login or toggle; ShareAsync
    /// tells it once before the first report.
    /// </summary>
    private bool _hasToldServerSharing;
    private string _shareStatus = "Partage désactivé : tout reste sur ce PC.";

    private string? _notice;
    /// <summary>
    /// Signature of the journal last used by Refresh; ShareAsync compares it with _sharedSignature
    /// to decide whether a new report is needed.
    /// </summary>
    private string _signature = string.Empty;
    private string _sharedSignature = string.Empty;
    private DateTimeOffset _savedAt;
    private DateTimeOffset _savesLookedAt;
    private DateTimeOffset _gameRunLookedAt;
    private DateTimeOffset _positionSentAt;
    private DateTimeOffset _correctionsAskedAt;
    private DateTimeOffset _drivingSentAt;
    /// <summary>
    /// Write time of the last game save read, so ReadLatestSaveAsync skips a save it already read.
    /// </summary>
    private DateTimeOffset? _lastSaveRead;
    /// <summary>
    /// Set whenever the journal's state changes; Flush clears it after writing the file.
    /// </summary>
    private bool _isDirty;
    private bool _isOpen;
    private bool _isConsentOpen;
    private bool _isReadingSave;
    /// <summary>
    /// True while the file could not be loaded safely; Tick then only retries Start at
    /// _logbookRetryAt and follows nothing else.
    /// </summary>
    private bool _isWaitingForLogbook;
    private DateTimeOffset _logbookRetryAt;
    private TimeSpan _logbookRetryDelay;
    /// <summary>
    /// Backing field of Tab; an index between DayTab and BoardTab.
    /// </summary>
    private int _tab;
    /// <summary>
    /// The action RequireConsent postponed until the player accepts; AcceptConsent runs it once and
    /// clears it.
    /// </summary>
    private Action? _afterConsent;
    /// <summary>
    /// Profile key the pages are filtered on; null shows all profiles together and "?" stands for
    /// records with no identified profile.
    /// </summary>
    private string? _viewProfile;
    /// <summary>
    /// Write time of the game's log when profiles were last noted, so the same log is not parsed
    /// twice.
    /// </summary>
    private DateTimeOffset? _profileLogLookedAt;
    private DateTimeOffset _profilesLookedAt;
    /// <summary>
    /// Whether the fines setting was read for all profiles since launch; the first look that probed
    /// the game process does it once.
    /// </summary>
    private bool _finesReadOnce;
    /// <summary>
    /// Profile waiting for the player's yes before it becomes the main profile.
    /// </summary>
    private string? _pendingMainProfile;
    private string? _mainProfileQuestion;

    /// <summary>
    /// Filters live blocks through IsGameRunning, so a block present without the game process is
    /// ignored.
    /// </summary>
    private readonly LiveBlockGuard _liveGuard = new();
    /// <summary>
    /// Last ShownKey and PageKey computed by Refresh; comparing with them decides between raising
    /// nothing, the live properties only, or every property.
    /// </summary>
    private string _shownKey = string.Empty;
    private string _pageKey = string.Empty;

    /// <remarks>
    /// Refreshed every quarter second, so the live duty clock does not lean on the journal's one-second tick.
    /// </remarks>
    private readonly DispatcherTimer _dutyTimer = new(DispatcherPriority.Background) { Interval = DutyEvery };
    /// <summary>
    /// Measures the rate of live readings taken by FollowDuty; it returns a note to log now and
    /// then and null the rest of the time.
    /// </summary>
    private readonly LiveRateMeter _dutyRate = new();
    public ObservableCollection<ProfileChoice> ProfileChoices { get; } = new();

    /// <summary>
    /// One entry per tab index, in index order; the Tab setter and the badge code index this list
    /// directly with the tab constants.
    /// </summary>
    public IReadOnlyList<JournalTab> Tabs { get; } = new[]
    {
        new JournalTab(DayTab, "Journée", "la page du jour", "M4,3 H20 V21 H4 Z M4,8 H20 M8.5,8 V21 M8.5,12.5 H20 M8.5,17 H20 M11,15 L13.5,10.5 L16,14 L18.5,10") { IsSelected = true },
        new JournalTab(TripsTab, "Voyages", "le registre des trajets", "M6,17.5 A2.5,2.5 0 1 1 5.99,17.5 Z M18,4 A2.5,2.5 0 1 1 17.99,4 Z M8.3,18.6 C12,18 10.5,13.5 13,12 C15.3,10.6 17.6,10.6 18,8.8"),
        new JournalTab(FinancesTab, "Finances", "résultats et graphiques", "M3,20.5 H21 M6,20 V14 M10,20 V9.5 M14,20 V12 M18,20 V5.5"),
        new JournalTab(BalanceTab, "Bilan", "bilan et trésorerie", "M12,3.5 V20.5 M7,20.5 H17 M4.5,7 H19.5 M4.5,7 L2,13 C2,15 7,15 7,13 Z M19.5,7 L17,13 C17,15 22,15 22,13 Z"),
        new JournalTab(PermitTab, "Permis", "points et dossier", "M2.5,5 H21.5 V19 H2.5 Z M5.5,9 H10.5 V15 H5.5 Z M13.5,10 H18.5 M13.5,14 H17"),
        new JournalTab(RouteTab, "En route", "le trajet en cours", "M12,2.5 C8.4,2.5 5.5,5.3 5.5,8.9 C5.5,13.8 12,21.5 12,21.5 C12,21.5 18.5,13.8 18.5,8.9 C18.5,5.3 15.6,2.5 12,2.5 Z M12,6.5 A2.4,2.4 0 1 1 11.99,6.5 Z"),
        new JournalTab(CompanyTab, "Compagnie", Messages.CompanyTabHint(3), "M7,9 A2.6,2.6 0 1 1 6.99,9 Z M17,9 A2.6,2.6 0 1 1 16.99,9 Z M12,6.5 A3,3 0 1 1 11.99,6.5 Z M2.5,19 C2.5,15.5 4.6,13.5 7,13.5 M21.5,19 C21.5,15.5 19.4,13.5 17,13.5 M6.5,20 C6.5,15.8 9,13.2 12,13.2 C15,13.2 17.5,15.8 17.5,20"),
        new JournalTab(BoardTab, "Classement", "la semaine du dorlavan", "M8,21 H16 M12,17 V21 M7,4 H17 V9 C17,12 14.8,14.5 12,14.5 C9.2,14.5 7,12 7,9 Z M7,6 H3.5 C3.5,9 5,10.5 7,10.5 M17,6 H20.5 C20.5,9 19,10.5 17,10.5"),
    };

    /// <summary>
    /// Sub-view-models filled from the journal in FillLists; they keep their identity for the
    /// window's lifetime, only their content changes.
    /// </summary>
    public DayPageViewModel DayPage { get; } = new();
    public BooksViewModel Books { get; } = new();
    public ObservableCollection<OffenceRow> Offences { get; } = new();
    public ObservableCollection<GaugeRow> Wear { get; } = new();
    public ObservableCollection<BoardRow> BestHabits { get; } = new();
    public ObservableCollection<BoardRow> WorstHabits { get; } = new();
    public ObservableCollection<BoardRow> TopEarners { get; } = new();
    public ObservableCollection<BoardRow> LongestHauls { get; } = new();
    /// <summary>
    /// Built in the constructor with delegates, so it always reads the current _logbook even after
    /// SetIdentity or Erase replace it.
    /// </summary>
    public DutyViewModel Duty { get; }

    /// <summary>
    /// Set by SetIdentity: empty when signed out, else the persona name.
    /// </summary>
    public string DriverName { get; private set; } = string.Empty;
    public string PermitNumber { get; private set; } = string.Empty;

    /// <summary>A Steam account is signed in, so the journal has someone to be kept for.</summary>
    public bool HasIdentity => _steamId is not null;

    /// <summary>
    /// Wires the community view-model's events to this journal and builds the commands. No account
    /// is known yet and the timers stay stopped until SetIdentity calls Start.
    /// </summary>
    public JournalViewModel(LauncherServices services, Func<AppSettings> getSettings, Action<AppSettings> saveSettings,
        Action requestSignIn, CommunityViewModel community, Func<bool> isModUpdateWaiting)
    {
        _services = services;
        Community = community;
        // A new board refills the four board lists and marks the week seen only when the board tab
        // is the one on screen.
        community.BoardChanged += () =>
        {
            FillBoards();
            Raise(nameof(HasBoard));
            Raise(nameof(BoardNotice));
            Raise(nameof(IsBoardFilteredEmpty));
            Raise(nameof(IsBoardWaiting));
            if (IsOpen && Tab == BoardTab) MarkBoardSeen();
            RaiseTeaser();
        };
        community.CompanyPageRequested += () => Tab = CompanyTab;
        community.RankingChanged += RaiseRankingNotice;
        community.ConsentFollowed += OnConsentChanged;
        // A new account record from the server may change what driving consent is offered, and may
        // be the moment queued consent decisions can be sent.
        community.MeChanged += () =>
        {
            Raise(nameof(ShareDriving));
            Raise(nameof(IsDrivingOffered));
            Raise(nameof(ShowGameBeforeLauncherBanner));
            _ = SendPendingConsentsAsync(Now);
        };
        // The company tab badge shows the pending request count; zero clears both the badge and
        // its hint rather than showing 0.
        community.PropertyChanged += (_, change) =>
        {
            switch (change.PropertyName)
            {
                case nameof(CommunityViewModel.RequestCount):
                    var count = community.RequestCount;
                    Tabs[CompanyTab].Badge = count > 0 ? count.ToString(CultureInfo.InvariantCulture) : null;
                    Tabs[CompanyTab].BadgeHint = count > 0 ? community.RequestCountText : null;
                    RaiseTeaser();
                    break;
                case nameof(CommunityViewModel.MyPublicId):
                    RaiseTeaser();
                    break;
                case nameof(CommunityViewModel.IsConnected):
                    Raise(nameof(ShowGameBeforeLauncherBanner));
                    break;
            }
        };
        _getSettings = getSettings;
        // Read once here; later kept in step by MarkBoardSeen, which both updates the field and
        // saves the setting.
        _seenBoardWeek = getSettings().SeenLeaderboardWeek;
        _saveSettings = saveSettings;
        _pendingConsents = new PendingConsents(getSettings, saveSettings);
        _requestSignIn = requestSignIn;
        _isModUpdateWaiting = isModUpdateWaiting;
        // A reader exists before any login so Tick never meets a null reader; SetIdentity replaces
        // it.
        _log = new TelemetryLogReader(TelemetryFolder);
        // Closes the Logbook before asking for a login, so the sign-in flow is not hidden behind
        // it.
        SignInCommand = new RelayCommand(() =>
        {
            IsOpen = false;
            _requestSignIn.Invoke();
        });
        // An empty journal with the built-in rules until Start loads the account's file or the
        // sample.
        _logbook = new Logbook(JournalRules.BuiltIn, new JournalState());
        // Sample mode is fixed for the view-model's lifetime, from the command-line option.
        IsSample = services.Options.JournalSample is not null;
        OpenCommand = new RelayCommand(Open);
        CloseCommand = new RelayCommand(() => IsOpen = IsConsentOpen = false);
        OpenRankingsCommand = new RelayCommand(() => OpenRankingsRequested?.Invoke());
        // Wraps around: from BoardTab (7) the next tab is (7 + 1) % 8 = 0, and from DayTab (0) the
        // previous one is (0 + 8 - 1) % 8 = 7.
        NextTabCommand = new RelayCommand(() => Tab = (Tab + 1) % TabCount);
        PreviousTabCommand = new RelayCommand(() => Tab = (Tab + TabCount - 1) % TabCount);
        // The view passes the tab index as a string parameter, parsed with the invariant culture.
        SelectTabCommand = new RelayCommand<string>(index => Tab = int.Parse(index, CultureInfo.InvariantCulture));
        AcceptConsentCommand = new RelayCommand(AcceptConsent);
        OpenConsentCommand = new RelayCommand(() => IsConsentOpen = true);
        EraseCommand = new RelayCommand(Erase);
        DismissNoticeCommand = new RelayCommand(() => Notice = null);
        // Choosing a main profile needs a real profile on screen that is not already the main one;
        // "?" cannot become main.
        SetMainProfileCommand = new RelayCommand(SetMainProfile,
            () => _viewProfile is { } key && key != "?" && !IsMainProfile);
        AssignUnattributedCommand = new RelayCommand(AssignUnattributed, () => CanAssignUnattributed);
        ConfirmMainProfileCommand = new RelayCommand(ConfirmMainProfile);
        CancelMainProfileCommand = new RelayCommand(CancelMainProfile);
        _timer.Tick += (_, _) => Tick();
        // The duty view-model gets the current logbook, the clock, a way to mark the journal
        // changed and the sample flag as delegates, not copies.
        Duty = new DutyViewModel(() => _logbook, () => Now, () => _isDirty = true, () => IsSample);
        // A change of duty mode changes what the gauges show, so every property is raised.
        Duty.ModeChanged += () => Raise(string.Empty);
        _dutyTimer.Tick += (_, _) => FollowDuty();
        DriverFile = new DriverFileViewModel(Books);
    }

    /// <summary>Feeds the duty clock between two journal ticks while the game is running.</summary>
    private void FollowDuty()
    {
        // Runs only while a real journal is loaded, duty mode is on and the last tick saw the
        // game; otherwise the one-second tick is enough.
        if (IsSample || _isWaitingForLogbook || !Duty.IsModeOn || _live is null) return;
        var now = Now;
        var live = ReadLive();
        // Passes no closed-game check here; the one-second Tick passes the process check instead.
        Duty.Feed(live, now, null);
        var note = _dutyRate.Note(now, live is not null);
        if (note is not null) _services.Log.Info(note);
    }

    /// <summary>
    /// The picker always ends with the "all profiles" choice, so more than one entry means at least
    /// one real profile exists.
    /// </summary>
    public bool HasProfiles => ProfileChoices.Count > 1;

    /// <summary>
    /// Created on first use; selecting the profile already shown does nothing, otherwise the
    /// picker, pages and fines notice follow the new choice.
    /// </summary>
    public ICommand SelectProfileCommand
        => _selectProfileCommand ??= new RelayCommand<ProfileChoice>(choice =>
        {
            if (choice is null || choice.Key == _viewProfile) return;
            _viewProfile = choice.Key;
            FillProfileChoices();
            Refresh(force: true);
            RefreshFinesNotice();
        });
    private ICommand? _selectProfileCommand;

    /// <summary>Fines off at the last read of the game profile shown.</summary>
    public bool IsFinesOff
    {
        get
        {
            // Sample data never reports fines off.
            if (IsSample) return false;
            // Looks at the profile on screen, or at the one played last when all profiles are
            // shown.
            var shown = GameFines.Shown(_logbook.State.Fines, _viewProfile ?? _logbook.LatestProfile);
            return shown is { State: FinesState.Off };
        }
    }

    public string FinesOffNotice => Messages.FinesOffNotice(_logbook.Rules.Rankings.ChangeDelayHours);

    /// <summary>The change delay, spelled out in the Logbook rule reminder.</summary>
    public int FinesDelayHours => _logbook.Rules.Rankings.ChangeDelayHours;

    /// <summary>
    /// When fines were turned back on, the moment the rankings count them as on again; null when
    /// that moment has passed or it does not apply.
    /// </summary>
    public DateTimeOffset? FinesBackAt
    {
        get
        {
            // A date only applies when the shown profile's fines are on and the switch time is
            // known; a moment already past gives null.
            if (IsSample) return null;
            var shown = GameFines.Shown(_logbook.State.Fines, _viewProfile ?? _logbook.LatestProfile);
            if (shown is not { State: FinesState.On, Since: { } since }) return null;
            return FinesRule.ShownFrom("on", since, null, null, _logbook.Rules.Rankings.ChangeDelay) is { } back && back > Now
                ? back
                : null;
        }
    }

    /// <summary>The fines record of the game profile played last.</summary>
    public FinesRecord? PlayedFines
        => GameFines.Shown(_logbook.State.Fines, _logbook.LatestProfile);

    public string FinesWaitingNotice => FinesBackAt is { } back ? Messages.FinesWaitingNotice(back) : string.Empty;


    /// <summary>True while the game still runs from before the launcher opened (a run not seen from its start).</summary>
    public bool IsGameBeforeLauncher
        => !IsSample && GameBeforeLauncher.OpenRunWithUnseenStart(_logbook.State.DrivingRuns) is not null;

    /// <summary>
    /// The home banner is shown while that run is not dismissed and the community's server
    /// is connected.
    /// </summary>
    public bool ShowGameBeforeLauncherBanner
        => !IsSample && Community.IsConnected
        && GameBeforeLauncher.ShouldWarn(_logbook.State.DrivingRuns, _dismissedUnseenRunId);

    public string GameBeforeLauncherTitle => "Le jeu a démarré avant le lanceur";

    public string GameBeforeLauncherLine
        => "Ton jeu roulait déjà quand le lanceur s'est ouvert : cette partie n'a pas été "
         + "vue du début, alors ses livraisons ne compteront pas au classement. "
         + "Ferme le jeu, puis lance-le avec le bouton JOUER du lanceur.";

    public string GameBeforeLauncherLineEn
        => "Your game was already running when the launcher opened: this run was not "
         + "seen from the start, so its deliveries will not count for the rankings. "
         + "Close the game, then start it with the launcher's PLAY button.";

    /// <summary>Short bilingual notice for the launcher's status line.</summary>
    public string GameBeforeLauncherShort
        => "Cette partie du jeu a démarré avant le lanceur : ses livraisons ne comptent "
         + "pas au classement. Ferme le jeu et relance-le avec le bouton JOUER du lanceur. "
         + "(This game run started before the launcher: its deliveries do not count for the rankings. "
         + "Close the game and start it with the launcher's PLAY button.)";

    /// <summary>
    /// Remembers the id of the open unseen run being dismissed, so a later run with the same
    /// problem warns again.
    /// </summary>
    public ICommand DismissGameBeforeLauncherCommand
        => _dismissGameBeforeLauncherCommand ??= new RelayCommand(() =>
        {
            _dismissedUnseenRunId = GameBeforeLauncher.OpenRunWithUnseenStart(_logbook.State.DrivingRuns)?.Id;
            RefreshGameBeforeLauncher(force: true);
        });
    private ICommand? _dismissGameBeforeLauncherCommand;
    private string? _dismissedUnseenRunId;

    // Whether the game-before-launcher warning was last shown, so it is logged once per run.
    private bool _shownGameBeforeLauncher;

    /// <summary>
    /// Raises the warning properties only when the unseen state changed, unless forced; the log
    /// line is written only on the switch from not shown to shown.
    /// </summary>
    private void RefreshGameBeforeLauncher(bool force = false)
    {
        var unseen = IsGameBeforeLauncher;
        if (!force && unseen == _shownGameBeforeLauncher) return;
        if (unseen && !_shownGameBeforeLauncher)
            _services.Log.Info("Game run: the game started before the launcher; its deliveries will not count for the rankings. Warning shown.");
        _shownGameBeforeLauncher = unseen;
        Raise(nameof(IsGameBeforeLauncher));
        Raise(nameof(ShowGameBeforeLauncherBanner));
        RaiseRankingNotice();
    }

    /// <summary>
    /// The last game run was not seen from its start, so that run's deliveries never count for the rankings.
    /// </summary>
    private bool LastRunUnseen => !IsSample
        && GameBeforeLauncher.LastRunStartUnseen(_logbook.State.DrivingRuns);

    /// <summary>The rankings notice to show; null when the community says nothing.</summary>
    public RankingNotice? RankingNotice => RankingNotices.Of(Community.Ranking, LastRunUnseen);

    public bool HasRankingNotice => RankingNotice is not null;

    public string RankingNoticeHeadline
        => RankingNotice is { } notice ? Messages.RankingNoticeFr(notice, Now).Headline : string.Empty;

    /// <summary>The reason lines, in the player's language.</summary>
    public string RankingNoticeWhy
        => RankingNotice is { } notice
            ? string.Join("\n", Messages.RankingNoticeFr(notice, Now).Lines)
            : string.Empty;

    public string RankingNoticeHeadlineEn
        => RankingNotice is { } notice ? Messages.RankingNoticeEn(notice, Now).Headline : string.Empty;

    public string RankingNoticeWhyEn
        => RankingNotice is { } notice
            ? string.Join("\n", Messages.RankingNoticeEn(notice, Now).Lines)
            : string.Empty;

    /// <summary>The ranking notice already shows the reason, so keep the card compact.</summary>
    public bool ShowsGameBeforeLauncherLine => IsGameBeforeLauncher && !HasRankingNotice;

    /// <summary>
    /// Everything shown on the ranking notice card depends on the notice, so all its properties
    /// move together.
    /// </summary>
    private void RaiseRankingNotice()
    {
        Raise(nameof(HasRankingNotice));
        Raise(nameof(RankingNoticeHeadline));
        Raise(nameof(RankingNoticeWhy));
        Raise(nameof(RankingNoticeHeadlineEn));
        Raise(nameof(RankingNoticeWhyEn));
        Raise(nameof(ShowsGameBeforeLauncherLine));
    }

    // Asking the server again while the notice is due. Stops when the notice is gone or no longer due.
    private DateTimeOffset _rankingDueAskedAt;
    private int _rankingDueAsks;

    /// <summary>
    /// Once the notice is due, asks the server again, spacing the asks out.
    /// </summary>
    private void TickRankingNotice(DateTimeOffset now)
    {
        var notice = RankingNotice;
        if (notice is null) { _rankingDueAsks = 0; return; }
        RaiseRankingNotice();
        if (!notice.IsDue(now)) { _rankingDueAsks = 0; return; }
        if (now - _rankingDueAskedAt >= RankingNotices.ReaskAfter(_rankingDueAsks))
        {
            _rankingDueAskedAt = now;
            _rankingDueAsks++;
            _ = Community.RefreshRankingAsync();
        }
    }

    /// <summary>Used when the journal waits for a community login.</summary>
    public ICommand SignInCommand { get; }

    /// <summary>
    /// Refreshes the fines notice properties after the fines records or the profile on screen
    /// change.
    /// </summary>
    private void RefreshFinesNotice()
    {
        Raise(nameof(IsFinesOff));
        Raise("IsFinesWaiting");
        Raise(nameof(FinesWaitingNotice));
    }

    /// <summary>
    /// Whether the profile shown on the Logbook is the chosen main profile.
    /// </summary>
    public bool IsMainProfile
        => _viewProfile is { } key && ProfileTimeline.Same(key, _logbook.State.MainProfile);

    /// <summary>Explains the action (in code for the toggle's text).</summary>
    public string MainProfileHint
        => IsMainProfile
            ? "Ton profil principal : le Logbook s'ouvre sur lui."
            : "En faire mon profil principal";

    public ICommand SetMainProfileCommand { get; }
    public ICommand AssignUnattributedCommand { get; }

    /// <summary>True when a real profile is shown and the journal holds entries that belong to none.</summary>
    public bool CanAssignUnattributed
        => !IsSample && _viewProfile is { } key && key != "?" && _logbook.HasUnattributed;

    /// <summary>
    /// Explains what the button does to the entries without a profile.
    /// </summary>
    public string UnattributedNotice
    {
        get
        {
            // Counts only trips without a profile, for the wording of the notice.
            var count = _logbook.State.Trips.Count(trip => trip.Profile is null);
            return Messages.ProfileUnattributed(count, _viewProfile is { } key ? ProfileName(key) : string.Empty);
        }
    }

    /// <summary>
    /// What the profile picker covers, right under it: records and money only. Hours, the
    /// permit and the company are shared by all the profiles.
    /// </summary>
    public string ProfileScopeNote => _viewProfile is null
        ? "Tous tes profils ensemble. Choisis un profil pour voir seulement ses chiffres."
        : "Les chiffres, l'argent et les pages de journée sont ceux de ce profil. "
          + "Ton permis, tes heures de conduite et ta compagnie te suivent dans tous tes profils.";

    /// <summary>
    /// "?" gets a fixed label; any other key is decoded back from its folder-name form.
    /// </summary>
    private static string ProfileName(string key) => key == "?" ? "Profil non identifié" : ProfileLocator.DecodeFolderName(key);

    /// <summary>
    /// Notes, at most once per change of the game's log, the profiles that played.
    /// Nothing happens when the game's log is missing.
    /// </summary>
    private bool NoteProfiles()
    {
        // Nothing is read when the environment or the game's documents path is unknown; WrittenAt
        // then gives null.
        var documents = _environment?.AtsDocumentsPath;
        var written = GameLogFile.WrittenAt(documents);
        if (written is null || written == _profileLogLookedAt) return false;
        // The write time is stored before reading, so a log that fails to read is not tried again
        // until the game writes it anew.
        _profileLogLookedAt = written;
        var snapshot = GameLogFile.Read(documents);
        if (snapshot is null) return false;
        var profiles = GameLogProfiles.Read(snapshot.Text, TimeZoneInfo.Local);
        // True only when the timeline gained something the journal must save.
        return profiles is not null && ProfileTimeline.Note(_logbook.State, profiles);
    }

    /// <summary>Builds the picker; called whenever the journal changes.</summary>
    private void FillProfileChoices()
    {
        // Profiles on disk are ignored for the sample, so its picker lists only profiles found in
        // the sample journal.
        IReadOnlyList<AtsProfile> runProfiles = IsSample ? Array.Empty<AtsProfile>() : _environment?.Profiles ?? Array.Empty<AtsProfile>();
        var folderKeys = runProfiles.Select(profile => ProfileLocator.KeyOf(profile.FolderName));
        var played = folderKeys.Concat(_logbook.KnownProfiles());
        var mainKey = _logbook.State.MainProfile;
        // Order of the picker: real profiles before "?", the main profile first among them, then
        // by display name ignoring case. The main profile is added even when nothing was played on
        // it, and Distinct removes keys met twice.
        var ordered = played.Concat(mainKey is null ? Array.Empty<string>() : new[] { mainKey })
            .Distinct()
            .OrderBy(key => key == "?")
            .ThenByDescending(key => ProfileTimeline.Same(key, _logbook.State.MainProfile))
            .ThenBy(ProfileName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // A profile no longer known falls back to showing all profiles, so the pages never filter
        // on a vanished key.
        if (_viewProfile is { } shown && !ordered.Contains(shown))
            _viewProfile = null;
        var choices = new List<ProfileChoice>();
        foreach (var profileKey in ordered)
        {
            // The main profile's label gets a star mark.
            var label = ProfileTimeline.Same(profileKey, _logbook.State.MainProfile)
                ? $"{ProfileName(profileKey)}  ★"
                : ProfileName(profileKey);
            choices.Add(new ProfileChoice(profileKey, label, profileKey == _viewProfile));
        }
        // The "all profiles" choice is always last and is selected when no profile is filtered.
        choices.Add(new ProfileChoice(null, "Tous mes profils", _viewProfile is null));
        // An unchanged list is left alone, so the picker's selection is not disturbed on every
        // journal change.
        if (choices.SequenceEqual(ProfileChoices)) return;
        Replace(ProfileChoices, choices);
        Raise(nameof(HasProfiles));
    }

    /// <summary>What the Logbook opens on: the chosen main profile, else the one met last.</summary>
    private void ChooseOpeningProfile()
    {
        // Falls back to null (all profiles) when the journal knows neither a main profile nor a
        // latest one.
        _viewProfile = _logbook.State.MainProfile ?? _logbook.LatestProfile;
        FillProfileChoices();
    }

    /// <summary>The question asked before the main profile changes; null when none is pending.</summary>
    public string? MainProfileQuestion
    {
        get => _mainProfileQuestion;
        // Raising IsConfirmingMainProfile with the question keeps the confirmation panel in step
        // with the pending question.
        private set { if (Set(ref _mainProfileQuestion, value)) Raise(nameof(IsConfirmingMainProfile)); }
    }

    /// <summary>True while the main-profile choice waits for the player's confirmation.</summary>
    public bool IsConfirmingMainProfile => _mainProfileQuestion is not null;

    public string MainProfileYes => "Oui";
    public string MainProfileNo => "Non";

    public ICommand ConfirmMainProfileCommand { get; }
    public ICommand CancelMainProfileCommand { get; }

    private void SetMainProfile()
    {
        // Does nothing without a real profile on screen.
        if (_viewProfile is not { } key || key == "?") return;
        // The ranking advice may return a question, for example while the ranking is affected by a
        // change; then the change waits for ConfirmMainProfile instead of happening now.
        var question = RankingAdvice.MainProfileQuestion(Community.Ranking,
            _logbook.State.MainProfile is not null, _logbook.Rules.Rankings.ChangeDelayHours, Now);
        if (question is not null)
        {
            _pendingMainProfile = key;
            MainProfileQuestion = question;
            return;
        }
        ChooseMainProfile(key);
    }

    private void ConfirmMainProfile()
    {
        // Only a pending profile is applied; the question is cleared either way.
        if (_pendingMainProfile is { } key)
        {
            ChooseMainProfile(key);
            // The notice quotes the delay from the community's ranking when known, else from the
            // journal's own rules.
            var delay = Community.Ranking?.ChangeDelayHours ?? _logbook.Rules.Rankings.ChangeDelayHours;
            Notice = Messages.MainProfileChanged(delay, Now);
        }
        _pendingMainProfile = null;
        MainProfileQuestion = null;
    }

    private void CancelMainProfile()
    {
        _pendingMainProfile = null;
        MainProfileQuestion = null;
        Notice = "Rien n'a changé : ton profil principal reste le même.";
    }

    private void ChooseMainProfile(string key)
    {
        // A refused or unchanged choice returns false, and nothing is logged or saved then.
        if (!ProfileTimeline.ChooseMain(_logbook.State, key, Now)) return;
        _services.Log.Info("Main game profile chosen for the Logbook (the rankings count it).");
        MarkChanged();
    }

    /// <summary>Files the profile-less records in the profile shown.</summary>
    private void AssignUnattributed()
    {
        // AssignUnattributed returns false when nothing moved; only a real move is logged and
        // saved.
        if (_viewProfile is not { } key || !_logbook.AssignUnattributed(key)) return;
        _services.Log.Info("Records without a game profile filed in the profile shown, at the player's request.");
        MarkChanged();
    }

    /// <summary>After changing the main profile or filing profile-less records.</summary>
    private void MarkChanged()
    {
        // Saves at once rather than at the next 20-second flush, then rebuilds the picker and
        // every list, because the change alters which records each page shows.
        _isDirty = true;
        Flush();
        FillProfileChoices();
        Refresh(force: true);
    }

    public CommunityViewModel Community { get; }

    /// <summary>A quiet notice for the player; null when there is nothing to tell.</summary>
    public string? Notice
    {
        get => _notice;
        // HasNotice follows Notice through the setter.
        private set { if (Set(ref _notice, value)) Raise(nameof(HasNotice)); }
    }

    public bool HasNotice => Notice is not null;

    /// <summary>
    /// Lets the window put its own text in the quiet notice; null hides it.
    /// </summary>
    public void ShowNotice(string? notice) => Notice = notice;

    public ICommand DismissNoticeCommand { get; }

    /// <summary>The permit just lost points.</summary>
    public event Action? PermitLost;

    /// <summary>The driving file, tariffs and calendar.</summary>
    public DriverFileViewModel DriverFile { get; }
    public ICommand OpenCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand OpenRankingsCommand { get; }
    public event Action? OpenRankingsRequested;

    public string CommunityNameText => _manifest?.CommunityName ?? EvsaNex.Core.Branding.Name;
    public string RankingsShortcutKicker => Messages.RankingsShortcutKicker(UiEnglish);
    public string RankingsShortcutTitle => Messages.RankingsShortcutTitle(UiEnglish);
    public string RankingsShortcutText => Messages.RankingsShortcutText(UiEnglish);
    public string RankingsShortcutButton => Messages.RankingsShortcutButton(UiEnglish);

    /// <summary>
    /// Read from the settings on each use, so a language change applies without rebuilding the
    /// view-model.
    /// </summary>
    private bool UiEnglish => Messages.IsEnglish(_getSettings().Language);

    public ICommand NextTabCommand { get; }
    public ICommand PreviousTabCommand { get; }
    public ICommand SelectTabCommand { get; }

    public ICommand AcceptConsentCommand { get; }
    public ICommand OpenConsentCommand { get; }
    public ICommand EraseCommand { get; }

    /// <summary>The journal shows the sample given on the command line.</summary>
    public bool IsSample { get; }

    public string SampleNotice => "DONNÉES D'EXEMPLE — rien ici ne vient de ton jeu";

    /// <summary>
    /// The sample always counts as consented; real data needs the JournalConsent setting.
    /// </summary>
    public bool HasConsent => IsSample || _getSettings().JournalConsent;

    /// <summary>At least one reading, trip or offence is in the journal.</summary>
    public bool HasData => IsSample || _logbook.State.LastSample is not null
        || _logbook.State.Trips.Count > 0 || _logbook.State.Offences.Count > 0;

    /// <summary>
    /// The plugin's telemetry folder sits under the launcher's root folder.
    /// </summary>
    private string TelemetryFolder => Path.Combine(_services.Paths.Root, "telemetry");

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            // Only opening (not closing) jumps the day page back to today and starts a board
            // refresh.
            if (Set(ref _isOpen, value) && value)
            {
                DayPage.GoToToday();
                _ = RefreshBoardAsync();
            }
        }
    }

    /// <summary>The dialog asking for consent to keep the local file.</summary>
    public bool IsConsentOpen { get => _isConsentOpen; set => Set(ref _isConsentOpen, value); }

    public int Tab
    {
        get => _tab;
        set
        {
            // Nothing happens when the value is unchanged, so reselecting the current tab does not
            // refresh the board again.
            if (!Set(ref _tab, value)) return;
            // Exactly one tab entry is marked selected: the one at the new index.
            for (var index = 0; index < Tabs.Count; index++) Tabs[index].IsSelected = index == value;
            if (value != CompanyTab) Community.ClearCompanyFocus();
            if (value == BoardTab) MarkBoardSeen();
            // The board and company tabs both show server data, so entering either one asks the
            // server for a fresh board.
            if (value is BoardTab or CompanyTab) _ = RefreshBoardAsync();
            if (value == CompanyTab && !IsSample) Community.RefreshMeAsync();
        }
    }

    // ---- sharing with the community ---------------------------------------------------------
    // Off by default. Until the player turns it on, nothing leaves this PC. Turning it off asks
    // the server to forget what it holds.

    /// <summary>The player said yes to the sharing of their information on the community's server.</summary>
    public bool ShareWithCommunity
    {
        // False without an account; the choice is stored per Steam account in the settings.
        get => _steamId is { } id && _getSettings().PreferencesOf(id).ShareJournal;
        set
        {
            // Ignored when signed out or when the value does not change, so the view's two-way
            // binding does not loop.
            if (_steamId is not { } id || value == ShareWithCommunity) return;
            _saveSettings(_getSettings().WithPreferences(
                id, SharingConsent.WithSharing(_getSettings().PreferencesOf(id), value)));
            // A toggled switch means the server is told again on the next send.
            _hasToldServerSharing = false;
            // Clearing the shared signature and the retry time makes the next tick send a full
            // report at once.
            _sharedSignature = string.Empty;
            _shareNotBefore = DateTimeOffset.MinValue;
            // With sharing on, a blocker such as a missing login or server takes precedence over
            // the "sharing on" text.
            ShareStatus = !value
                ? "Partage désactivé : tout reste sur ce PC."
                : ShareBlocker() ?? "Partage activé : tes livraisons vont au serveur de la communauté.";

            // Turning sharing off tells the server right away and pushes the queued consent
            // decisions without waiting for a tick; the sample never talks to the server.
            if (!value && !IsSample)
            {
                _ = Community.SetSharingAsync(false);

                // Forgetting is a decision too, and the one that most needs to reach the server.
                SendPendingConsentsNow();
            }

            Raise(nameof(ShareWithCommunity));
            Raise(nameof(ShareTruck));
            Raise(nameof(ShareLivePosition));
            Raise(nameof(ShareDriving));
        }
    }

    /// <summary>The version of the sharing text the player accepted, for this account (0: never).</summary>
    private int AgreedVersion()
    {
        // 0 means the account never accepted a version of the sharing text, which ShareTruck and
        // ShareLivePosition read as no coverage.
        if (_steamId is not { } id) return 0;
        return SharingConsent.AgreedVersion(_getSettings().PreferencesOf(id));
    }

    public bool ShareTruck
    {
        get => SharingConsent.CoversTruck(AgreedVersion());
        set
        {
            // These sub-choices can only change while sharing itself is on and an account is
            // signed in.
            if (_steamId is not { } id || !ShareWithCommunity || value == ShareTruck) return;
            _saveSettings(_getSettings().WithPreferences(
                id, SharingConsent.WithTruck(_getSettings().PreferencesOf(id), value)));
            // The server is told in the background; TellConsentAsync updates the status and saves
            // the confirmation when the server accepts.
            _ = TellTruckConsentAsync();
        }
    }

    public string ShareTruckLabel
        => "Mon camion et mon arrivée dans la compagnie sur ma fiche";

    public bool ShareLivePosition
    {
        get => SharingConsent.CoversLivePosition(AgreedVersion());
        set
        {
            // Same guards as ShareTruck; the status text says whether the position now goes to the
            // members' map or has left it.
            if (_steamId is not { } id || !ShareWithCommunity || value == ShareLivePosition) return;
            _saveSettings(_getSettings().WithPreferences(
                id, SharingConsent.WithLivePosition(_getSettings().PreferencesOf(id), value)));
            _ = TellConsentAsync(value
                ? "Ta position, ta vitesse et ta livraison en cours paraissent sur la carte des membres pendant que tu roules."
                : "Ta position ne part plus : tu as quitté la carte des membres.");
        }
    }

    /// <summary>Driving settings, mileage and game time are shared.</summary>
    public bool ShareDriving
    {
        // Requires sharing on and a saved accepted wording; Accepted returns null once withdrawn.
        get => _steamId is { } id && ShareWithCommunity && DrivingConsent.Accepted(_getSettings().PreferencesOf(id)) is not null;
        set
        {
            if (_steamId is not { } id || !ShareWithCommunity || value == ShareDriving) return;
            // Switching on never saves anything here: the event asks the screen to show the text,
            // and raising the property makes the toggle fall back until OnDrivingConsentChanged is
            // called after the player accepts.
            if (value)
            {
                // The switch turns on only once the text is in front of the player
                // (the screen calls OnDrivingConsentChanged when they accept it).
                DrivingConsentRequested?.Invoke();
                Raise(nameof(ShareDriving));
                return;
            }
            // Switching off saves the withdrawal, resets the send state and pushes the decision to
            // the server immediately.
            _saveSettings(_getSettings().WithPreferences(
                id, DrivingConsent.Withdrawn(_getSettings().PreferencesOf(id))));
            ShareStatus = "Tes réglages de conduite, tes km et ton temps de jeu ne partent plus : le serveur les efface.";
            OnDrivingConsentChanged();
            SendPendingConsentsNow();
        }
    }

    /// <summary>A decision the server has not had takes this path without waiting for a tick.</summary>
    public void SendPendingConsentsNow()
    {
        // Marks the queued decisions as due now before sending, so the send below does not wait
        // for the queue's own timing.
        _pendingConsents.SendSoon();
        _ = SendPendingConsentsAsync(Now);
    }

    private async Task SendPendingConsentsAsync(DateTimeOffset now)
    {
        // Needs a real journal, an account and a connected community; otherwise the queue waits
        // for the next tick or the next account change.
        if (IsSample || _steamId is not { } id || !Community.IsConnected) return;

        // The queue sends what is due through these two callbacks: one withdraws driving consent,
        // the other confirms the sharing text version.
        var outcome = await _pendingConsents.SendDueAsync(
            now, id, Community.Me,
            () => Community.SetDrivingConsentAsync(accepted: false),
            version => Community.SetSharingAsync(true, version));

        // A confirmed change resets the logged failure kind and makes the next share re-examine
        // everything.
        if (outcome is CommunityOutcome.Ok)
        {
            _services.Log.Info("Consent change confirmed by the server.");
            _lastConsentFailure = null;

            OnConsentChanged();
        }
        else if (outcome is { } failed && failed != _lastConsentFailure)
        {
            // One line per kind of failure, not one per attempt.
            _services.Log.Info($"Consent change not confirmed yet ({failed}): sent again later.");
            _lastConsentFailure = failed;
        }
    }

    public string ShareDrivingLabel
        => "Mes réglages de conduite, mes km et mon temps de jeu";

    /// <summary>Whether the server is asking for this consent.</summary>
    public bool IsDrivingOffered => DrivingConsent.IsOffered(Community.Me);

    /// <summary>Asked when the player switches driving sharing on: the screen opens the reading.</summary>
    public event Action? DrivingConsentRequested;

    /// <summary>Called once the driving consent changed: the next send re-examines everything.</summary>
    public void OnDrivingConsentChanged()
    {
        // Clearing the stamps forces a new report and driving data on the next tick, under the new
        // consent.
        _sharedSignature = string.Empty;
        _shareNotBefore = DateTimeOffset.MinValue;
        _drivingSentAt = DateTimeOffset.MinValue;

        Raise(nameof(ShareDriving));
        Raise(nameof(IsDrivingOffered));
    }

    private bool DrivingCovered()
    {
        // Driving data needs both the player's accepted wording and the server's offer in the
        // current account record.
        if (_steamId is not { } id) return false;
        return DrivingConsent.Covers(_getSettings().PreferencesOf(id), Community.Me);
    }

    /// <summary>The wording the accepted version is saved with (the server stores what was read).</summary>
    private string DrivingAcceptedWording()
    {
        // Without an account or an accepted version, the current wording is used.
        if (_steamId is not { } id)
            return DrivingConsent.Wording;
        return DrivingConsent.Accepted(_getSettings().PreferencesOf(id)) ?? DrivingConsent.Wording;
    }

    public string ShareLiveLabel => "Ma position en direct sur la carte des membres";

    public string ShareLiveText =>
        "Si tu coches «\u00A0Ma position en direct sur la carte des membres\u00A0», les membres "
        + "connectés (au site ou au lanceur) voient, pendant que le jeu roule, où est ton camion, "
        + "ta vitesse et ta livraison en cours (ville de départ et d'arrivée), sous ton nom Steam. "
        + "Les visiteurs non connectés voient seulement un point anonyme à une position arrondie, "
        + "sans nom, sans vitesse ni livraison. Le serveur ne garde pas ces positions : chacune "
        + "disparaît deux minutes après ton dernier envoi. Pour arrêter, décoche la case (ou coupe "
        + "le partage) : ta position quitte la carte aussitôt.";

    /// <summary>Tells the server the truck consent.</summary>
    public Task<CommunityOutcome> TellTruckConsentAsync()
        => TellConsentAsync(SharingConsent.CoversTruck(AgreedVersion())
            ? "Ton camion et ton arrivée dans ta compagnie paraîtront sur ta fiche."
            : "Ta fiche ne montre plus ton camion ni ton arrivée dans ta compagnie : le serveur efface tes camions.");

    /// <summary>
    /// With nothing agreed (version 0) or in sample mode, no call is made and the outcome counts as
    /// Ok. Otherwise the agreed version is sent; only an Ok outcome with an account saves the
    /// version as confirmed, and any other outcome is logged for a later send. Either way the next
    /// share re-examines everything.
    /// </summary>
    private async Task<CommunityOutcome> TellConsentAsync(string status)
    {
        var agreed = AgreedVersion();
        ShareStatus = status;
        Raise(nameof(ShareTruck));
        Raise(nameof(ShareLivePosition));
        var outcome = IsSample || agreed == 0
            ? CommunityOutcome.Ok
            : await Community.SetSharingAsync(true, agreed);
        if (_steamId is { } id && outcome == CommunityOutcome.Ok)
            _saveSettings(_getSettings().WithPreferences(
                id, SharingConsent.Confirmed(_getSettings().PreferencesOf(id), agreed)));
        else if (!IsSample)
            _services.Log.Info($"Sharing text {agreed} not confirmed by the server yet ({outcome}): sent again later.");
        OnConsentChanged();
        return outcome;
    }

    /// <summary>
    /// Also raised from the community's ConsentFollowed event, so the sub-toggles reflect
    /// server-side changes.
    /// </summary>
    private void OnConsentChanged()
    {
        // The next send re-examines everything.
        _sharedSignature = string.Empty;
        _shareNotBefore = DateTimeOffset.MinValue;
        Raise(nameof(ShareTruck));
        Raise(nameof(ShareLivePosition));
    }

    public string ShareStatus
    {
        get => _shareStatus;
        private set => Set(ref _shareStatus, value);
    }

    // ---- what the player reads ----------------------------------------------------------

    public bool IsLive => _live is not null;

    /// <summary>The game as seen right now; null when nothing is running.</summary>
    public TelemetrySnapshot? CurrentLive => _live;

    /// <summary>The job in progress kept by the journal.</summary>
    public ActiveJob? WaitingJob => _logbook.State.Active;

    public JournalState LogbookState => _logbook.State;

    public WeekRules Week => _logbook.Rules.Week;

    public double SpeedingToleranceKmh => _logbook.Rules.Speeding.ToleranceKmh;

    /// <summary>
    /// A job shows either from the live block or, with the game closed, from the job the journal
    /// kept.
    /// </summary>
    public bool HasJob => HasIdentity && (_live?.Job is not null || _live is null && _logbook.State.Active is not null);

    public string LiveTitle
    {
        get
        {
            // The live job wins; a live block without a job says paused or waiting, and only with
            // no live block does the kept job show.
            if (_live?.Job is { } job) return Messages.JournalEnRoute(job.SourceCity, job.DestinationCity);
            if (_live is not null) return _live.IsPaused ? "Jeu en pause." : "En attente d'un contrat.";
            return _logbook.State.Active is { } waiting
                ? Messages.JournalEnRoute(waiting.SourceCity, waiting.DestinationCity)
                : "Le jeu n'est pas lancé.";
        }
    }

    public string LiveDetail
    {
        get
        {
            if (_live?.Job is { } job)
            {
                // NavigationMetres / 1000 gives kilometres, so 154000 m shows 154 km left; zero
                // hides the remainder.
                var remains = _live.NavigationMetres > 0
                    ? $"  ·  {Messages.FormatKm(_live.NavigationMetres / 1000)} restants" : string.Empty;
                // MassKg / 1000 gives tonnes, so 24000 kg is passed as 24.
                return $"{job.Cargo}  ·  {Messages.FormatTonnes(job.MassKg / 1000)}{remains}";
            }
            return _live is null && _logbook.State.Active is { } waiting
                ? $"{waiting.Cargo}  ·  contrat en attente, jeu fermé"
                : string.Empty;
        }
    }

    /// <summary>The whole route in one place: where from, where to, what, for what.</summary>
    public bool HasRoute => Route is not null;

    /// <summary>
    /// The route comes from the live job, or from the kept job only while no live block exists; a
    /// live block without a job gives no route even if the journal keeps one.
    /// </summary>
    private (string Source, string SourceCompany, string Destination, string DestinationCompany,
        string Cargo, double MassKg, long Income, int PlannedKm)? Route
        => _live?.Job is { } job
            ? (job.SourceCity, job.SourceCompany, job.DestinationCity, job.DestinationCompany,
                job.Cargo, job.MassKg, job.Income, job.PlannedKm)
            : _live is null && _logbook.State.Active is { } waiting
            ? (waiting.SourceCity, waiting.SourceCompany, waiting.DestinationCity, waiting.DestinationCompany,
                waiting.Cargo, waiting.MassKg, waiting.Income, waiting.PlannedKm)
            : null;

    /// <summary>
    /// An empty city name shows a dash instead of a blank.
    /// </summary>
    public string RouteFrom => Route?.Source is { Length: > 0 } source ? source : "—";
    public string RouteFromCompany => Route?.SourceCompany ?? string.Empty;
    public string RouteTo => Route?.Destination is { Length: > 0 } destination ? destination : "—";
    public string RouteToCompany => Route?.DestinationCompany ?? string.Empty;

    public string RouteCargo => Route is { } route
        ? $"{route.Cargo}  ·  {Messages.FormatTonnes(route.MassKg / 1000)}" : string.Empty;

    /// <summary>
    /// Zero or negative income shows a dash.
    /// </summary>
    public string RouteIncome => Route is { Income: > 0 } route
        ? Messages.FormatMoney(route.Income) : "—";

    /// <summary>Game time left on the route, or an empty mark before the game knows.</summary>
    public string RouteEta => _live is { Job: not null, NavigationSeconds: > 0 } live
        ? Messages.FormatGameDuration((long)(live.NavigationSeconds / 60d)) : "—";

    /// <summary>How far the truck has come along its planned route (0 to 1).</summary>
    public double RouteProgress => Route is { PlannedKm: > 0 } route
            && _live is { Job: not null, NavigationMetres: > 0 } live
        ? Math.Clamp(1 - (live.NavigationMetres / 1000) / route.PlannedKm, 0, 1)
        : 0;

    // ---- the truck in front of the driver --------------------------------------------------

    public string SpeedText => _live is not null ? $"{_live.SpeedKmh:0}" : "—";

    /// <summary>
    /// A limit of zero means the game knows none, and a dash shows.
    /// </summary>
    public string SpeedLimitText => _live is { SpeedLimitMs: > 0 }
        ? $"{_live.SpeedLimitKmh:0}" : "—";

    /// <summary>Over the limit by more than the tolerance.</summary>
    /// <remarks>Without a known limit nothing is said.</remarks>
    public bool IsOverLimit => _live is { SpeedLimitMs: > 0 }
        && _live.SpeedKmh > _live.SpeedLimitKmh + _logbook.Rules.Speeding.ToleranceKmh;

    /// <summary>
    /// The game clock comes from the journal's last sample, so it stays shown after the game
    /// closes.
    /// </summary>
    public string GameClock => _logbook.State.LastSample is { } sample
        ? Messages.FormatGameClock(sample.GameMinutes) : "—";

    /// <summary>
    /// These four read the cached strip page that RefreshStripFines rebuilds during a full refresh.
    /// </summary>
    public string StripFinesHeading => _stripFines.Heading;

    public string StripFinesFigure => _stripFines.Figure;

    public string StripFinesDetail => _stripFines.Detail;

    public bool HasFreshFine => _stripFines.IsFresh;

    public string RecordLine => DrivingStrip.RecordLine(Permit.OnRecord.Count);

    /// <summary>
    /// Never negative, even if the record count would be.
    /// </summary>
    public int RecordCount => Math.Max(0, Permit.OnRecord.Count);

    public string DriverMineLine => Messages.DriverMineLine(IsLive ? TruckName : null, HasRoute ? RouteTo : null);

    /// <summary>The cargo, the distance left and the time left, for the driving strip.</summary>
    public string StripRouteLine => Route is { } route
        ? DrivingStrip.KeepPartsTogether(DrivingStrip.RouteLine(route.Cargo, RemainingKm, RouteEta))
        : LiveDetail;

    /// <summary>Source to destination, else the journal's own title.</summary>
    public string StripRouteTitle => Route is { } route
        ? $"{route.Source} → {route.Destination}" : LiveTitle;

    /// <summary>Turns the strip red only when something truly asks for it.</summary>
    public bool StripIsAlert => HasConsent && DrivingStrip.IsAlert(
        HoursLevel == GaugeLevel.Bad, IsOverLimit, HasFreshFine, IsSuspended);

    /// <summary>Recomputes the strip's fines page from the journal.</summary>
    private void RefreshStripFines(DateTimeOffset now)
        => _stripFines = DrivingStrip.Fines(
            _logbook.State, _viewProfile, now, _logbook.Rules.Week, Permit.OnRecord.Count);

    /// <summary>
    /// Initial strip shown before the first refresh: no fresh fine, zero money, an empty record.
    /// </summary>
    private StripFines _stripFines = new(false, "Amendes · semaine", Messages.FormatMoney(0), DrivingStrip.RecordLine(0));

    /// <summary>
    /// Metres are divided by 1000 before formatting as kilometres; zero shows a dash.
    /// </summary>
    public string RemainingKm => _live is { NavigationMetres: > 0 } live
        ? Messages.FormatKm(live.NavigationMetres / 1000) : "—";

    /// <summary>
    /// Whether the Logbook shows the duty day (the mode plus a clock day).
    /// When it does, the gauges show its clock.
    /// </summary>
    private bool UsesDutyClock => Duty.IsModeOn && Duty.HasClockDay;

    /// <summary>
    /// Fraction of the allowed hours used, from the duty clock or from the journal's hours.
    /// </summary>
    public double HoursFraction => UsesDutyClock ? Duty.ClockUsed : _logbook.Hours.Fraction;

    /// <summary>
    /// Without the duty clock and without data, a dash shows instead of a duration.
    /// </summary>
    public string HoursRemaining => UsesDutyClock
        ? Duty.ClockText
        : HasData ? Messages.FormatGameDuration(_logbook.Hours.RemainingMinutes) : "—";

    /// <summary>The whole summary in one line, for the Logbook shortcut.</summary>
    public string EntrySummary
        => HasIdentity
            ? HasData
                ? $"Permis {PermitPointsText}  ·  {HoursRemaining} de conduite"
                : "Prêt pour ton premier trajet"
            : "Connecte-toi avec Steam pour le tenir";

    /// <summary>The detail under the hours gauge.</summary>
    public string HoursLine => UsesDutyClock
        ? Duty.ClockDetail
        : !Duty.IsModeOn
            ? (!HasData ? "Pas encore de données : le plugin n'a rien rapporté pour ce compte." : Messages.HoursLine(_logbook.Hours))
            : Duty.Guide;

    /// <summary>
    /// Over the hours is bad, near them is watch, anything else is good, unless the duty clock sets
    /// the level.
    /// </summary>
    public GaugeLevel HoursLevel => UsesDutyClock
        ? Duty.ClockLevel
        : _logbook.Hours.IsOver ? GaugeLevel.Bad
        : _logbook.Hours.IsWarning ? GaugeLevel.Watch
        : GaugeLevel.Good;

    public string HoursRule => Messages.HoursRule(_logbook.Rules.HoursOfService);

    /// <summary>The label names what the gauge counts.</summary>
    public string HoursTitle => _logbook.Rules.HoursOfService.IsRealTime
        ? "HEURES DE CONDUITE RÉELLE"
        : "HEURES DE CONDUITE";

    /// <summary>
    /// Recomputed on each read from the journal at the current time, filtered on the profile on
    /// screen.
    /// </summary>
    private PermitStatus Permit => _logbook.Permit(Now, _viewProfile);

    public int PermitPoints => Permit.Points;
    public int PermitMaxPoints => Permit.Threshold;
    public int PermitPointsLeft => Permit.Points;
    public string PermitPointsText => Messages.PermitPointsOf(Permit);
    public string PermitRule => Messages.PermitRule(_logbook.Rules);
    public bool IsPermitInactive => HasData && Permit.IsInactive;

    /// <summary>The player's permit is suspended.</summary>
    public bool IsSuspended => HasConsent && Permit.IsSuspended;
    public string PermitLine => !HasData
        ? "Pas encore de données : le plugin n'a rien rapporté pour ce compte."
        : Messages.PermitLine(Permit);

    /// <summary>The points held by the profile the Logbook shows.</summary>
    public string PermitProfileLine
        => HasData && _viewProfile is { } profile
            ? Messages.ProfilePoints(ProfileName(profile), _logbook.PointsHeldBy(profile, Now))
            : string.Empty;

    /// <summary>The points still to come back.</summary>
    public string PermitNextBack => Messages.PermitNextBack(Permit, _logbook.Rules.Rankings.ChangeDelayHours);

    public string FinesRuleTitle => "🚨 Amendes du jeu obligatoires";

    /// <summary>What the game must keep, named with the community's name.</summary>
    public string FinesRuleText => Messages.FinesRuleText(
        _manifest?.CommunityName ?? EvsaNex.Core.Branding.Name,
        _logbook.Rules.Rankings.ChangeDelayHours);

    public string PermitBonusLine => HasData
        ? Messages.PermitBonusLine(Permit, _logbook.Rules)
        : string.Empty;

    /// <summary>
    /// Brand and model only when the brand is known; otherwise a generic label.
    /// </summary>
    public string TruckName => _live is { TruckBrand.Length: > 0 } ? $"{_live.TruckBrand} {_live.TruckName}" : "Camion";
    /// <summary>
    /// The odometer falls back to the journal's last sample when the game is not running.
    /// </summary>
    public string Odometer => _live is not null ? Messages.FormatKm(_live.OdometerKm)
        : _logbook.State.LastSample is { } sample ? Messages.FormatKm(sample.OdometerKm) : "—";

    public string FuelText => _live is not null ? Messages.FormatLitres(_live.FuelLitres) : "—";
    public string FuelRange => _live is { FuelRangeKm: > 0 } ? Messages.FormatKm(_live.FuelRangeKm) : "—";

    /// <summary>
    /// Litres per km times 100: 0.35 L/km shows 35.0 L/100 km.
    /// </summary>
    public string FuelConsumption => _live is { FuelLitresPerKm: > 0 } live
        ? $"{live.FuelLitresPerKm * 100:0.0} L/100 km" : "—";

    public string RestStop => _live is { RestStopMinutes: > 0 } live
        ? Messages.FormatGameDuration(live.RestStopMinutes) : "—";

    /// <summary>The lamps, the brake and the cruise control, in words.</summary>
    public string Lamps => _live is not null
        ? string.Join("  ·  ", new[]
        {
            _live.Has(TruckSwitches.Engine) ? "Moteur en marche" : "Moteur coupé",
            _live.Has(TruckSwitches.LowBeam | TruckSwitches.HighBeam) ? "Phares allumés" : "Phares éteints",
            _live.Has(TruckSwitches.Wipers) ? "Essuie-glaces" : null,
            _live.CruiseMs > 0 ? $"Régulateur {_live.CruiseMs * 3.6:0} km/h" : null,
            _live.Has(TruckSwitches.ParkingBrake) ? "Frein de stationnement" : null,
        }.Where(text => text is not null)!)
        : "—";

    public bool HasOffences => _logbook.State.Offences.Count > 0;

    // ---- the weekly boards, read from the server's API -----------------------------------

    /// <summary>The last week of the board the player has seen, for the teaser.</summary>
    private string? _seenBoardWeek;

    /// <summary>
    /// In sample mode without a loaded ranking file the plain sample board is used; otherwise the
    /// board the community chose to show.
    /// </summary>
    private CommunityLeaderboard? Board => IsSample && !Community.HasSampleRanking
        ? Community.Board
        : Community.ShownBoard;

    /// <summary>
    /// A board counts as present only when at least one of its three lists has rows.
    /// </summary>
    public bool HasBoard => Board is { } board
        && (board.BestHabits.Count > 0 || board.TopEarners.Count > 0 || board.LongestHauls.Count > 0);

    public bool IsBoardFilteredEmpty => !HasBoard && Community.IsFilteredBoardEmpty;

    /// <summary>
    /// Waiting means neither a board nor a board emptied by a filter.
    /// </summary>
    public bool IsBoardWaiting => !HasBoard && !IsBoardFilteredEmpty;

    public string BoardNotice
    {
        get
        {
            // Checked in order: sample board, community without a server, then the week or an
            // empty-board message.
            if (IsSample && !Community.HasSampleRanking) return "CLASSEMENT D'EXEMPLE — noms et chiffres inventés";
            if (!Community.HasApi && !Community.HasSampleRanking) return "Ta communauté n'a pas encore de serveur pour le Logbook.";
            return HasBoard
                ? "Semaine du " + Board!.Week
                : "Personne au classement pour l'instant. La première livraison partagée ouvre le bal.";
        }
    }

    /// <summary>Reading the board of a new week marks it as seen.</summary>
    private void MarkBoardSeen()
    {
        // Does nothing without a board or when its week was already seen.
        if (Board is not { } board || board.Week == _seenBoardWeek) return;
        _seenBoardWeek = board.Week;

        // Nothing is remembered for the sample boards.
        if (!IsSample) _saveSettings(_getSettings() with { SeenLeaderboardWeek = board.Week });
        RaiseTeaser();
    }

    /// <summary>
    /// Only with an account; the sample uses its fixed public id so the teaser can find the player
    /// on the sample board.
    /// </summary>
    public LogbookTeaser? Teaser => HasIdentity
        ? LogbookTeaser.Pick(Board,
            IsSample ? "exemple-toi" : Community.MyPublicId,
            _seenBoardWeek, Community.RequestCount)
        : null;

    public string? TeaserText => Teaser?.Text;

    public bool HasTeaser => Teaser is not null;

    public bool IsTeaserNew => Teaser?.IsNew ?? false;

    private void RaiseTeaser()
    {
        Raise(nameof(Teaser));
        Raise(nameof(TeaserText));
        Raise(nameof(HasTeaser));
        Raise(nameof(IsTeaserNew));
    }

    /// <summary>
    /// Local wall time, read afresh on every use.
    /// </summary>
    private static DateTimeOffset Now => DateTimeOffset.Now;

    /// <summary>
    /// Called on each login change; it finalises the previous account and starts the new one. Every
    /// field tied to one account is reset here before Start loads the next.
    /// </summary>
    public void SetIdentity(ulong? steamId, string? persona)
    {
        DriverName = steamId is null ? string.Empty : persona!;
        // Built from the Steam id: for id 123456789012, id % 10000 gives 9012 and id / 10000 %
        // 1000000 gives 345678, so "Q-9012-345678".
        PermitNumber = steamId is null
            ? string.Empty
            : $"Q-{steamId.Value % 10000:0000}-{steamId.Value / 10000 % 1000000:000000}";

        // Only a real login change finalises the previous account.
        if (steamId == _steamId && (_store is not null || steamId is null || IsSample)) { Raise(string.Empty); return; }
        // The previous account's changes are saved before the store is swapped.
        Flush();
        _timer.Stop();
        _dutyTimer.Stop();
        _steamId = steamId;
        // No store for the sample or when signed out; the file name is the Steam id in invariant
        // digits.
        _store = steamId is { } id && !IsSample
            ? new JournalStore(_services.Paths.Root, id.ToString(System.Globalization.CultureInfo.InvariantCulture))
            : null;
        _log = new TelemetryLogReader(TelemetryFolder);
        _live = null;
        _hasToldServerSharing = false;
        _sharedSignature = string.Empty;
        _shareNotBefore = DateTimeOffset.MinValue;
        _lastSaveRead = null;
        _isWaitingForLogbook = false;
        _profileLogLookedAt = null;
        // A blank journal until Start loads this account's file.
        _logbook = new Logbook(JournalRules.BuiltIn, new JournalState());
        Duty.Reset(null);
        ChooseOpeningProfile();
        ShareStatus = !ShareWithCommunity
            ? "Partage désactivé : tout reste sur ce PC."
            : ShareBlocker() ?? "Partage activé : tes livraisons vont au serveur de la communauté.";
        Start();
    }

    private void Start()
    {
        // Sample mode builds everything in memory and starts no timer, so nothing is read or
        // saved.
        if (IsSample)
        {
            // "suspended" builds the sample with a blocked permit; "empty" gives an empty journal;
            // other values are also parsed as a duty scenario.
            var blocked = _services.Options.JournalSample == "suspended";
            var sample = _services.Options.JournalSample == "empty"
                ? new JournalState()
                : SampleJournal.Create(JournalRules.BuiltIn, Now, blocked,
                    SampleDuty.Parse(_services.Options.JournalSample));
            _logbook = new Logbook(JournalRules.BuiltIn, sample);
            ChooseOpeningProfile();
            var sampleDuty = SampleDuty.Parse(_services.Options.JournalSample);
            // No live block for the empty sample or for a duty scenario without the game.
            _live = _services.Options.JournalSample == "empty" || !SampleDuty.HasGame(sampleDuty)
                ? null
                : SampleJournal.Live(sample, SampleDuty.IsStopped(sampleDuty));

            // Some duty scenarios run without a job or without a trailer.
            if (_live is not null && !SampleDuty.HasJob(sampleDuty)) _live = _live with { Job = null };
            if (_live is not null && SampleDuty.IsBobtail(sampleDuty))
                _live = _live with { Switches = _live.Switches & ~TruckSwitches.Trailer };

            Duty.Reset(_live);

            // A board sample file replaces the sample board and company built from the sample journal.
            if (_services.Options.BoardSample is { } file)
            {
                // A board sample file replaces the board, ranking and player entry shown by the
                // community view-model.
                var board = BoardSample.Load(file);
                Community.ShowSampleRanking(new CommunityViewModel.SampleRanking(
                    board.Ranking, board.You, board.Board));
            }
            else if (_services.Options.JournalSample != "empty")
            {
                Community.ShowSampleBoard(SampleJournal.Leaderboard(JournalRules.BuiltIn, Now));
                Community.ShowSampleCompany(SampleJournal.CompanyMembers(Now), "exemple-toi");
            }

            Refresh(force: true);
            return;
        }

        // Without consent or a store, only the page is refreshed: nothing is loaded and the timers
        // stay stopped.
        if (!HasConsent || _store is null)
        {
            Refresh(force: true);
            return;
        }

        // Loads the file; LastRead then tells how the read went.
        var journal = _store.Load();

        // A file that may not be saved over is kept and retried, never replaced by an empty journal.
        if (!_store.LastRead.MaySave)
        {
            WaitForLogbook();
            return;
        }

        if (_isWaitingForLogbook)
        {
            // Coming back from a wait: the notice is cleared only if it is still the lock notice,
            // so another notice shown meanwhile stays.
            _isWaitingForLogbook = false;
            // Clears only the lock notice.
            if (Notice == Messages.JournalKept(new FileRead(FileReadOutcome.Locked, _store.FilePath)))
                Notice = null;
            _services.Log.Info("Logbook loaded after waiting for it.");
        }

        // Non-null when the file was unreadable and set aside; a new journal then starts and the
        // player is told.
        var kept = Messages.JournalKept(_store.LastRead);
        if (kept is not null)
        {
            _services.Log.Info($"Logbook unreadable, set aside at {_store.LastRead.KeptAt}; a new one starts.");
            Notice = kept;
        }

        // A brand-new file records the permit reset as done; an existing file gets it once.
        var freshFile = _store.LastRead.Outcome == FileReadOutcome.Missing;
        var permitResetBefore = journal.PermitResetDone;
        if (freshFile)
        {
            PermitReset.MarkNew(journal, Now);
        }
        else if (PermitReset.ApplyOnce(journal, Now))
        {
            // The offences and hours are cleared; the records and the money are kept.
            _services.Log.Info("Permit reset for the move to the community server: points back to the maximum, "
                + "offences and hours cleared; trips and money kept.");
            Notice = "Nouveau départ : ton permis repart à neuf avec le serveur de la communauté.";
        }

        // An existing file drops a last reading that came from the plugin's test host.
        if (!freshFile)
        {
            // Remove returns the dropped reading, or null when the last reading was a real one.
            var reading = TestHostReading.Remove(journal);
            if (reading is not null)
            {
                _services.Log.Info(string.Create(CultureInfo.InvariantCulture,
                    $"Journal: the last reading came from the plugin's test host (odometer {reading.OdometerKm:0} km, game minute {reading.GameMinutes}): removed."));
                _isDirty = true;
            }
        }

        _logbook = new Logbook(JournalRules.BuiltIn, journal);
        // Duty is reset without a live block; the next tick feeds it.
        Duty.Reset(null);

        // The profiles the game kept track of before this session.
        _isDirty |= NoteProfiles();
        ChooseOpeningProfile();
        // A reset applied or marked just now is saved at once, so it is not applied again if the
        // launcher closes before the next flush.
        if (journal.PermitResetDone != permitResetBefore)
        {
            _isDirty = true;
            Flush();
        }
        // For a new file, the logbook starts after the last event already in the folder, so
        // earlier events are not applied to it.
        if (freshFile)
        {
            // A new journal starts after what the game already wrote: only what it says from here on is read.
            var pending = new TelemetryLogReader(TelemetryFolder).ReadNew();
            if (pending is { Count: > 0 })
                _logbook.StartAfter(pending[^1]);
        }
        // The 20-second save cadence counts from the load.
        _savedAt = Now;
        Refresh(force: true);
        _timer.Start();

        // The duty clock follows the live block at its own quicker cadence.
        _dutyTimer.Start();
    }

    /// <summary>Keeps the file that cannot be read and tries it again without giving up on it.</summary>
    private void WaitForLogbook()
    {
        // Called only from Start after a load, so the store and its LastRead exist.
        var read = _store!.LastRead;
        if (!_isWaitingForLogbook)
        {
            // The first failure logs, shows the kept-file notice and sets the 30-second retry
            // delay.
            _isWaitingForLogbook = true;
            _services.Log.Info($"Logbook not loaded ({read.Outcome}), kept as it is at {read.KeptAt}; nothing is written to it.");
            Notice = Messages.JournalKept(read);
            _logbookRetryDelay = FirstLockedLogbookRetry;
        }
        else
        {
            // Each further look doubles the wait, up to ten minutes.
            _logbookRetryDelay = TimeSpan.FromTicks(Math.Min(_logbookRetryDelay.Ticks * 2, LastLockedLogbookRetry.Ticks));
        }

        // Only a locked file is retried on its own.
        _logbookRetryAt = read.Outcome == FileReadOutcome.Locked
            ? Now + _logbookRetryDelay
            : DateTimeOffset.MaxValue;
        Refresh(force: true);
        // The tick must run so it can retry Start when the time comes.
        _timer.Start();
    }

    /// <summary>Called by the window once its environment and manifest are known.</summary>
    public void SetContext(LauncherEnvironment? environment, CommunityManifest? manifest)
    {
        _environment = environment;
        _manifest = manifest;
        if (!IsSample)
        {
            ShareStatus = !ShareWithCommunity
                ? "Partage désactivé : tout reste sur ce PC."
                : ShareBlocker() ?? "Partage activé : tes livraisons vont au serveur de la communauté.";
            // Profiles are noted only once the journal is loaded, so a waiting or absent file is
            // never marked changed.
            if (HasConsent && _store is not null && !_isWaitingForLogbook) _isDirty |= NoteProfiles();
            FillProfileChoices();
        }
        // The environment and manifest feed many texts, so every property is raised.
        Raise(string.Empty);
    }

    /// <summary>The window runs the action once the journal has its consent; the journal asks first if it does not.</summary>
    public void RequireConsent(Action then)
    {
        // With consent the action runs now; otherwise the dialog opens and AcceptConsent runs it
        // later.
        if (HasConsent) { then(); return; }
        _afterConsent = then;
        IsConsentOpen = true;
    }

    // ---- commands ------------------------------------------------------------------------

    private void Open()
    {
        // The Logbook always opens on the day tab.
        Tab = DayTab;

        // Opens straight onto the pages when the door allows it; every other door goes through the
        // consent step first.
        var door = LogbookDoors.For(HasIdentity, HasConsent, _isModUpdateWaiting());
        if (door == LogbookDoor.Pages) { IsOpen = true; return; }

        RequireConsent(() => IsOpen = true);
    }

    private void AcceptConsent()
    {
        IsConsentOpen = false;
        // First acceptance saves the consent, then clears the account and sets it again, so
        // SetIdentity does a full restart that creates the store and loads the file.
        if (!IsSample && !_getSettings().JournalConsent)
        {
            _saveSettings(_getSettings() with { JournalConsent = true });
            var steamId = _steamId;
            _steamId = null;
            SetIdentity(steamId, DriverName);
        }
        // The postponed action is taken and cleared before it runs, so it runs at most once.
        var then = _afterConsent;
        _afterConsent = null;

        then?.Invoke();
        Raise(string.Empty);
    }

    private void Erase()
    {
        // Nothing to erase for the sample or without a store.
        if (IsSample || _store is null) return;
        _store.Erase();
        // Keeps waiting only if the store still may not be saved after erasing.
        _isWaitingForLogbook &= !_store.LastRead.MaySave;
        // Keeps the current rules and starts from an empty state; the save and profile-log stamps
        // are cleared so both are read again.
        _logbook = new Logbook(_logbook.Rules, new JournalState());
        Duty.Reset(null);
        _lastSaveRead = null;
        _profileLogLookedAt = null;
        ChooseOpeningProfile();
        _services.Log.Info("Journal erased by the player.");
        ShareStatus = "Logbook effacé de ce PC.";
        Refresh(force: true);
    }

    /// <summary>
    /// Saves what changed, for example when the launcher is closing.
    /// </summary>
    public void Flush()
    {
        // Writes only a changed, real journal that has a store.
        if (!_isDirty || IsSample || _store is null) return;
        _store.Save(_logbook.State);
        _isDirty = false;
    }

    // ---- following the game ----------------------------------------------------------------

    public event Action<DateTimeOffset, TelemetrySnapshot?>? LiveRead;
    public event Action? FinesTurnedOff;
    public event Action? FinesTurnedOn;
    public event Action<IReadOnlyList<string>>? GameClosedWithFinesOff;

    /// <summary>
    /// The test-host option reads the named test block directly, skipping the guard; otherwise the
    /// guard checks the game process before accepting a block.
    /// </summary>
    private TelemetrySnapshot? ReadLive()
        => _services.Options.LiveFromTestHost
            ? SharedTelemetry.Read("Local\\OverdriveQuebecTelemetryTestHarness")
            : _liveGuard.Accept(SharedTelemetry.Read(), IsGameRunning);

    /// <summary>
    /// Logs each time a block is found while the game process is not running.
    /// </summary>
    private bool IsGameRunning()
    {
        var running = _services.Processes.IsRunningQuick("amtrucks");
        if (!running)
            _services.Log.Info("Journal: a live block appeared with no game running: ignored (a test program, not the game).");
        return running;
    }

    /// <summary>Follows game runs and the game's fines setting; true when a run started or ended.</summary>
    private bool FollowGameRun(DateTimeOffset now)
    {
        // Needs both the environment and the game's documents path; without them no run is
        // followed.
        if (_environment is not { } environment || environment.AtsDocumentsPath is not { } documents) return false;

        // Creates the runs list when the journal has none yet, so runs are recorded in the
        // journal's own state.
        var runs = _logbook.State.DrivingRuns ??= new List<DrivingRun>();
        var failuresBefore = _gameRuns.ProbeFailures;
        // Set only if the watch calls the process probe during this look; it stays null otherwise
        // and the steps below that need it are skipped.
        bool? isRunning = null;
        var runChanged = _gameRuns.Observe(now,
            () =>
            {
                var up = _services.Processes.IsRunningQuick("amtrucks");
                isRunning = up;
                return (up, up ? _services.Processes.IdentityOfQuick("amtrucks") : null);
            },
            () => GameRunWatch.ReadAll(environment.Profiles, documents),
            runs);
        // Logs only on the first probe failure, not on later ones.
        if (failuresBefore == 0 && _gameRuns.ProbeFailures > 0)
            _services.Log.Info("Game run: the process list could not be read; this look skipped (logged once).");

        // Reads one profile's fines setting from its config files; an unknown folder or an IO or
        // access error gives Unknown instead of throwing.
        FinesState ReadFines(string folder)
        {
            try
            {
                var profile = environment.Profiles.FirstOrDefault(
                    candidate => string.Equals(candidate.FolderName, folder, StringComparison.OrdinalIgnoreCase));
                return profile is not null
                    ? GameFines.Read(DrivingConfigFiles.For(profile, documents))
                    : FinesState.Unknown;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                return FinesState.Unknown;
            }
        }

        // Fines records keyed by profile folder, created when missing.
        var finesByProfile = _logbook.State.Fines ??= new Dictionary<string, FinesRecord>();
        var changed = false;
        if (isRunning is { } gameRunning)
        {
            // Reports settings files written while the game runs. Only a write to the profile
            // config during the latest, still-open and seen run can change that profile's fines
            // record.
            foreach (var write in _configWrites.Observe(now, gameRunning,
                () => environment.Profiles.Select(profile => (profile.FolderName, DrivingConfigFiles.For(profile, documents))),
                ConfigWriteWatch.LastWriteOf))
            {
                // "*" stands for a write that concerns all profiles; a single profile is logged as
                // the first six characters of its pseudonymous key.
                var scope = write.Profile == "*"
                    ? "all profiles"
                    : "profile " + PseudonymKey.Process.Profile(write.Profile).Substring(0, 6);
                _services.Log.Info($"Settings file written while the game runs: {write.File} ({scope}), {write.SinceWatchStart.TotalMinutes:0.0} min after the watch began.");
                if (write.File != "profile config.cfg" || runs.Count == 0) continue;
                var run = runs[^1];
                if (run is null || run.EndedAt is not null || run.IsEndUnseen) continue;
                var before = GameFines.Shown(finesByProfile, write.Profile)?.State;
                changed |= GameFines.NoteDuringRun(run, finesByProfile, write.Profile, ReadFines(write.Profile), now, ReadFines);
                var after = GameFines.Shown(finesByProfile, write.Profile)?.State;
                // Compares the state before and after the write: going off raises FinesTurnedOff,
                // being on raises FinesTurnedOn.
                if (GameFines.TurnedOff(before, after))
                {
                    _services.Log.Info("Game fines switched off during the run: notice shown over the game.");
                    FinesTurnedOff?.Invoke();
                }
                else if (after == FinesState.On)
                {
                    FinesTurnedOn?.Invoke();
                }
            }
        }

        // The first look that probed the game reads the fines of every profile, whether or not a
        // run changed.
        if (!_finesReadOnce && isRunning is not null)
        {
            _finesReadOnce = true;
            changed = GameFines.Observe(finesByProfile, GameRunWatch.ReadAll(environment.Profiles, documents), now, ReadFines);
            RefreshFinesNotice();
        }

        // When a run starts, its settings at start are used; when it ends, the settings read after
        // its exit.
        if (runChanged && runs[^1] is { } last)
            changed |= GameFines.Observe(finesByProfile, last.EndedAt is null ? last.AtStart : last.AfterExit, now, ReadFines);

        if (changed)
        {
            _isDirty = true;
            _services.Log.Info("Game fines option: " + string.Join(", ", finesByProfile.Select(pair =>
                "profile " + PseudonymKey.Process.Profile(pair.Key).Substring(0, 6) + " " + GameFines.Word(pair.Value.State))) + ".");
            RefreshFinesNotice();
        }

        // Logs what was read for the changed run; a finished run whose profiles still have fines
        // off raises GameClosedWithFinesOff with them.
        if (runChanged && runs[^1] is { } ended)
        {
            _services.Log.Info(ended.EndedAt is not null
                ? $"Game run: driving settings read after its exit for {ended.AfterExit.Count} profile(s), {ended.ChangedProfiles().Count()} changed during the run."
                : ended.StartedAt is null
                    ? "Game run: the game was already running, its driving settings at start are unknown."
                    : $"Game run: driving settings read at its start for {ended.AtStart.Count} profile(s).");
            if (ended.EndedAt is not null)
            {
                var toTurnBackOn = GameFines.ToTurnBackOn(ended, _logbook.LatestProfile);
                if (toTurnBackOn is { Count: > 0 }) GameClosedWithFinesOff?.Invoke(toTurnBackOn);
            }
        }

        // Runs on every look, so the banner follows a run that starts or ends.
        RefreshGameBeforeLauncher();
        return runChanged;
    }

    private void Tick()
    {
        try
        {
            // Each tick reads Now once and passes it on, so all steps of the tick agree on the
            // time.
            var now = Now;
            TickRankingNotice(now);
            // While waiting for the file only the retry is checked; nothing is read or written.
            if (_isWaitingForLogbook)
            {
                if (now >= _logbookRetryAt) Start();
                return;
            }

            _live = ReadLive();
            // The closed-game check lets the duty clock tell a closed game apart from a missing
            // block.
            Duty.Feed(_live, now, () => !_services.Processes.IsRunningQuick("amtrucks"));
            // Listeners get null in sample mode, so the sample's made-up truck never reaches them.
            LiveRead?.Invoke(now, IsSample ? null : _live);

            var telemetry = _log.ReadNew();
            // Profiles are looked at when new events came in or every 10 seconds.
            if ((telemetry.Count > 0 || now - _profilesLookedAt >= LookAtProfilesEvery) && !IsSample)
            {
                _profilesLookedAt = now;
                if (NoteProfiles())
                {
                    _isDirty = true;
                    FillProfileChoices();
                }
            }

            foreach (var telemetryEvent in telemetry)
            {
                // Each event may change the journal; job starts and fines also go to the duty
                // view-model.
                _isDirty |= _logbook.Apply(telemetryEvent);
                if (telemetryEvent.Type == "job.started") Duty.OnJobStarted(telemetryEvent);
                else if (telemetryEvent.Type == "fined") Duty.OnFined(telemetryEvent);
            }

            if (_live is { } live)
            {
                // Every live reading is applied as a sample and marks the journal changed.
                _logbook.Apply(new DriveSample(now, live.Session, live.GameMinutes, live.IsPaused, live.SpeedMs,
                    live.SpeedLimitMs, live.OdometerKm, live.Has(TruckSwitches.Engine), live.FuelLitres, 0, null));
                _isDirty = true;
            }

            if (now - _savesLookedAt >= LookAtSavesEvery)
            {
                _savesLookedAt = now;
                // Started without awaiting; ReadLatestSaveAsync guards against overlapping reads
                // itself.
                _ = ReadLatestSaveAsync();
            }

            if (now - _gameRunLookedAt >= LookAtGameRunEvery && !IsSample)
            {
                _gameRunLookedAt = now;
                _isDirty |= FollowGameRun(now);
            }

            // Saves at most every 20 seconds while something changed.
            if (_isDirty && now - _savedAt >= SaveEvery)
            {
                _savedAt = now;
                Flush();
            }

            // A normal refresh: only changed signatures or keys raise properties.
            Refresh(force: false);
            // Both server sends are started without awaiting; each has its own guards and timing.
            _ = SendPendingConsentsAsync(now);
            _ = ShareAsync(now);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("Journal tick failed", error);
        }
    }

    /// <summary>Reads the money and the company from the latest game save, once per new save.</summary>
    private async Task ReadLatestSaveAsync()
    {
        // One read at a time, and only once the environment is known.
        if (_isReadingSave || _environment is not { } environment) return;
        _isReadingSave = true;
        try
        {
            var read = await Task.Run<(BankReading? Bank, CompanySnapshot Company)?>(() =>
            {
                // Runs off the UI thread: picks the latest save of any profile and returns null
                // when it is the one already read.
                var save = SaveReader.FindLatest(environment.Profiles, DateTimeOffset.UtcNow);
                if (save is null || save.WrittenAt == _lastSaveRead) return null;
                _lastSaveRead = save.WrittenAt;
                // The share flags let the game keep writing or deleting the save while it is read.
                using var stream = new FileStream(save.Path, FileMode.Open, FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete);
                var bytes = new byte[stream.Length];
                stream.ReadExactly(bytes);
                var (content, text) = SaveReader.Open(bytes);
                _services.Log.Info($"Save {Path.GetFileName(Path.GetDirectoryName(save.Path))} of profile '{save.Profile.Name}': {content}.");
                // A save whose text cannot be opened still counts as read, so it is not tried
                // again.
                if (text is null) return null;
                var units = SaveReader.Parse(text);
                // A bank reading is made only when the summary has a money figure; the company
                // snapshot is always returned.
                var bank = SaveReader.Summarise(units).Money is { } money
                    ? new BankReading { At = save.WrittenAt, Balance = money, Profile = save.Profile.FolderName }
                    : null;
                return (bank, CompanyReader.Read(units, save.WrittenAt, save.Profile.FolderName));
            });
            if (read is { } found)
            {
                // Applied back on the calling context after the await, then the journal is marked
                // changed.
                if (found.Bank is { } reading) _logbook.ApplyBank(reading);
                _logbook.ApplyCompany(found.Company);
                _isDirty = true;
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _services.Log.Error("Save not readable: " + error.Message, null);
        }
        finally
        {
            // Cleared in all cases, so a failed read does not block the next one.
            _isReadingSave = false;
        }
    }

    /// <summary>Why sharing cannot happen right now; null when nothing stands in the way.</summary>
    private string? ShareBlocker()
    {
        // Checked in order: account, then server, then connection; null means sharing can go
        // ahead.
        if (_steamId is null)
            return "Connecte-toi d'abord avec Steam : le partage a besoin de savoir que c'est bien toi.";
        if (!Community.HasApi && !Community.HasSampleRanking)
            return "Ta communauté n'a pas encore de serveur pour le Logbook.";
        return Community.IsConnected
            ? null
            : "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie).";
    }

    private async Task ShareAsync(DateTimeOffset now)
    {
        // Skips when sharing is off, blocked, already running or paused after a failure.
        if (IsSample || _isSharing || !ShareWithCommunity || ShareBlocker() is not null || now < _shareNotBefore) return;
        _isSharing = true;
        try
        {
            // The server is told sharing is on once; a refusal pauses sharing and nothing else is
            // sent this time.
            if (!_hasToldServerSharing)
            {
                var told = await Community.SetSharingAsync(true);
                if (told != CommunityOutcome.Ok)
                {
                    PauseSharing(now, told, null);
                    return;
                }
                _hasToldServerSharing = true;
            }

            var withDriving = DrivingCovered();
            // A full report is sent only when the journal's signature changed since the last
            // accepted one.
            if (_sharedSignature != _signature)
            {
                // The signature is captured before the await, so a change made while the report
                // travels is sent on a later tick.
                var signature = _signature;
                var report = await Community.ReportAsync(JournalReports.ForServer(
                    _logbook.State, _logbook.Rules, now, AgreedVersion(), withDriving));
                if (!report.IsOk)
                {
                    PauseSharing(now, report.Outcome, report.ErrorCode);
                    return;
                }
                _sharedSignature = signature;
                ShareStatus = "Partage activé : tes livraisons vont au serveur de la communauté.";
            }

            // Driving data goes at most every 10 minutes and only under driving consent.
            if (withDriving && now - _drivingSentAt >= SendDrivingEvery)
            {
                _drivingSentAt = now;
                var runs = _logbook.State.DrivingRuns ??= new List<DrivingRun>();
                // Runs get ids before sending, and the main profile is made sure of when the
                // accepted wording covers the ranking profile; either change marks the journal
                // changed.
                _isDirty |= GameRunWatch.EnsureIds(runs, now);
                var wording = DrivingAcceptedWording();
                _isDirty |= DrivingConsent.CoversRankingProfileFor(wording)
                    && ProfileTimeline.EnsureMain(_logbook.State, _logbook.LatestProfile, now);
                var driving = await Community.ReportDrivingAsync(JournalReports.DrivingFor(_logbook.State, now, wording, null, null));
                if (driving.IsOk)
                    _services.Log.Info($"Driving data sent: {driving.Value.Days} day(s), {driving.Value.Sessions} run(s), {driving.Value.Refused} refused.");
                else if (driving.ErrorCode is "driving_consent_off" or "driving_data_off")
                    _ = Community.RefreshMeAsync();

                // Duty days are sent only after the driving data was accepted.
                if (driving.IsOk)
                {
                    var days = await Community.ReportDutyDaysAsync(JournalReports.DutyDaysFor(_logbook.State, now, wording));
                    if (days.IsOk)
                        _services.Log.Info($"Logbook days sent: {days.Value.Days} day(s), {days.Value.Offences} offence(s), {days.Value.Refused} refused.");
                }
            }

            // Staff corrections are asked every 10 minutes; a change to the permit forces a full
            // refresh.
            if (now - _correctionsAskedAt >= AskCorrectionsEvery)
            {
                _correctionsAskedAt = now;
                var corrections = await Community.GetCorrectionsAsync();
                if (corrections.IsOk && _logbook.ApplyCorrections(
                        corrections.Value.VoidedOffences ?? Array.Empty<string>(), corrections.Value.Since,
                        corrections.Value.VoidedDutyOffences, corrections.Value.BeforeOpening))
                {
                    _services.Log.Info("Journal: the staff's corrections applied to the permit.");
                    _isDirty = true;
                    Refresh(force: true);
                }
            }

            // The position goes only while the game is not paused, every 10 seconds, and only
            // under live-position consent.
            if (_live is { IsPaused: false } live && now - _positionSentAt >= SendPositionEvery
                && SharingConsent.CoversLivePosition(AgreedVersion()))
            {
                _positionSentAt = now;
                // The route string is "source → destination" with a job, null without one.
                var route = live.Job is { } job ? job.SourceCity + " → " + job.DestinationCity : null;
                await Community.SendPositionAsync(new PositionReport(live.X, live.Y, live.Z, live.Heading, live.SpeedKmh, route));
            }
        }
        finally
        {
            _isSharing = false;
        }
    }

    private void PauseSharing(DateTimeOffset now, CommunityOutcome outcome, string? code)
    {
        // Offline or a server error waits 2 minutes; any other refusal waits 10 minutes.
        var offline = outcome is CommunityOutcome.Offline or CommunityOutcome.ServerError;
        _shareNotBefore = now + (offline ? ShareRetryOffline : ShareRetryRefused);
        ShareStatus = outcome switch
        {
            CommunityOutcome.Offline or CommunityOutcome.ServerError
                => "Le serveur de la communauté ne répond pas pour l'instant. Ton Logbook continue sur ce PC.",
            CommunityOutcome.SignedOut
                => "Reconnecte-toi avec Steam pour retrouver la communauté (classement, compagnie).",
            CommunityOutcome.TooFast
                => Messages.ShareFailed("le serveur demande une pause; rien n'est perdu"),
            _ => Messages.ShareFailed(Messages.CommunityRefusal(code, false)),
        };
    }

    private async Task RefreshBoardAsync()
    {
        // The sample never asks the server.
        if (!IsSample) await Community.RefreshBoardAsync(false);
    }

    // ---- refreshing the page ---------------------------------------------------------------

    private void Refresh(bool force)
    {
        // The signature sums up what the lists are built from: counts, permit points, the latest
        // company time, the duty and day-log cursors and the profile choices. Its fifth field
        // (index 4) is the permit points, which the points check below reads back.
        var state = _logbook.State;
        var now = Now;
        var permit = _logbook.Permit(now, null);
        var signature = $"{state.Trips.Count}|{state.Offences.Count}|{state.Moves.Count}|{state.Bank.Count}|{permit.Points}"
            + $"|{state.Companies.Count}-{state.Companies.Values.Select(company => company.At).DefaultIfEmpty().Max():O}"
            + $"|{state.Duty.Count}|{state.Duty.LastOrDefault()?.End}|{state.DayLog?.CursorSession}-{state.DayLog?.CursorNumber}"
            + $"|{_viewProfile}|{state.MainProfile}";
        if (force || signature != _signature)
        {
            // Compares the points in the old signature with the new ones: old "3|2|0|1|12|…" with
            // 10 points now raises PermitLost. With no old signature the new points are used, so
            // nothing is raised on the first fill.
            var pointsBefore = _signature.Length > 0 && int.TryParse(_signature.Split('|')[4], out var points)
                ? points
                : permit.Points;
            _signature = signature;
            FillLists(now, permit);
            if (permit.Points < pointsBefore) PermitLost?.Invoke();
        }

        // The wear gauges are checked on every refresh; FillWear skips itself when nothing moved.
        FillWear();
        var pageKey = PageKey(signature, now);
        var shownKey = ShownKey(signature, now);
        // A page key change (new minute, game started or stopped, job taken or dropped) raises
        // every property; otherwise only a changed shown key raises the live properties.
        if (force || pageKey != _pageKey)
        {
            _pageKey = pageKey;
            _shownKey = shownKey;
            RefreshStripFines(now);
            Raise(string.Empty);
            return;
        }

        if (shownKey == _shownKey) return;
        _shownKey = shownKey;
        foreach (var name in LiveProperties) Raise(name);
    }

    /// <summary>
    /// Changes on a new signature, a new minute, or when the live block or its job appears or
    /// disappears.
    /// </summary>
    private string PageKey(string signature, DateTimeOffset now)
        => string.Create(CultureInfo.InvariantCulture,
            $"{signature}|{now:yyyyMMddHHmm}|{_live is not null}|{_live?.Job is not null}");

    private string ShownKey(string signature, DateTimeOffset now)
    {
        // Without a live block only the signature and the minute matter.
        if (_live is not { } live)
            return string.Create(CultureInfo.InvariantCulture, $"{signature}|{now:yyyyMMddHHmm}|no-live");
        // Adds the rounded live figures, so small changes below the rounding do not raise the live
        // properties.
        return string.Create(CultureInfo.InvariantCulture,
            $"{signature}|{now:yyyyMMddHHmm}|{live.Session}|{live.GameMinutes}|{live.IsPaused}|{live.SpeedMs:0.0}|{live.SpeedLimitMs:0.0}|{live.OdometerKm:0.0}|{live.FuelLitres:0}|{live.Job?.SourceCity}|{live.Job?.DestinationCity}|{Wear.Count}|{Wear.FirstOrDefault()?.Fraction:0.000}");
    }

    private void FillLists(DateTimeOffset now, PermitStatus permit)
    {
        var state = _logbook.State;
        // Offences still on the permit's record, keyed by id.
        var onRecord = permit.OnRecord.ToDictionary(entry => entry.Offence.Id);
        var tickets = PermitCalculator.Tickets(state.Offences, _logbook.Rules);
        // Newest offences first, at most sixty rows.
        Replace(Offences, state.Offences.AsEnumerable().Reverse().Take(RowsShown).Select(offence =>
        {
            // An offence no longer on the record is rebuilt with its ticket and expiry and marked
            // recovered.
            var entry = onRecord.GetValueOrDefault(offence.Id)
                ?? new PermitEntry(offence, tickets[offence.Id], PermitCalculator.ExpiryOf(offence, _logbook.Rules)) { IsRecovered = true };
            // A voided offence is worded as before the opening or as voided; any other one carries
            // its ticket.
            var detail = offence.IsVoided
                ? offence.IsBeforeOpening
                    ? Messages.OffenceBeforeOpening(offence.Detail)
                    : Messages.OffenceVoided(offence.Detail)
                : Messages.OffenceWithTicket(offence.Detail, entry, permit.IsGameScale);
            // The profile name is added only when the picker shows profiles; a row is highlighted
            // only while on the record with points taken.
            return new OffenceRow(
                Messages.FormatDay(offence.At),
                offence.Label,
                Messages.OffenceInProfile(detail, offence.Profile is { } profile && HasProfiles ? ProfileName(profile) : null),
                Messages.OffencePointsTaken(entry.Points),
                Messages.TicketFine(entry.Ticket, offence.GameFine),
                onRecord.ContainsKey(offence.Id) && entry.Points > 0,
                offence.IsFromGame);
        }));
        Books.Fill(_logbook, _viewProfile, now, type => _logbook.Rules.OffenceFor(type).Label);
        // The community sees the player's permit only with data and an active permit; null
        // otherwise.
        Community.SetOwnPermit(HasData && !permit.IsInactive
            ? new MemberPermit(permit.Points, permit.Threshold, permit.IsSuspended)
            : null);
        DayPage.Fill(_logbook, DriverName, _manifest?.CommunityName ?? EvsaNex.Core.Branding.Name, _viewProfile ?? _logbook.LatestProfile);
        FillBoards();
    }

    private void FillWear()
    {
        // No live wear gives an empty list of gauges.
        var wear = _live?.Wear;
        (string Name, double Worn)[] parts = wear is null
            ? Array.Empty<(string, double)>()
            : new (string, double)[]
            {
                ("Moteur", wear.Engine),
                ("Transmission", wear.Transmission),
                ("Cabine", wear.Cabin),
                ("Châssis", wear.Chassis),
                ("Pneus", wear.Wheels),
                ("Remorque", wear.WorstTrailer),
                ("Cargaison", wear.Cargo),
            };
        // Skips rebuilding when the count is the same and every gauge moved by at most 0.004 of
        // its fraction.
        if (Wear.Count == parts.Length
            && !parts.Where((part, index) => Math.Abs(Wear[index].Fraction - (1 - part.Worn)) > 0.004).Any())
            return;
        // A gauge shows what is left: worn 0.12 gives 0.88, at watch level since it is between 0.1
        // and 0.25; worn 0.25 or more is bad.
        Replace(Wear, parts.Select(part => new GaugeRow(
            part.Name,
            1 - part.Worn,
            Messages.FormatPercent(1 - part.Worn),
            part.Worn >= 0.25 ? GaugeLevel.Bad : part.Worn >= 0.1 ? GaugeLevel.Watch : GaugeLevel.Good)));
    }

    private void FillBoards()
    {
        // The sample without a ranking file uses the fixed sample id to mark the player's row.
        var you = IsSample && !Community.HasSampleRanking ? "exemple-toi" : Community.MyPublicId;
        var board = Board;
        // Points are clamped between 0 and the permit's maximum before display.
        Replace(BestHabits, BoardRows(board?.BestHabits, you,
            week => $"{Math.Clamp(week.Points, 0, PermitMaxPoints)} / {PermitMaxPoints}",
            week => $"{Messages.FormatKm(week.DistanceKm)}  ·  {week.Offences} infraction(s)"));
        Replace(WorstHabits, BoardRows(board?.WorstHabits, you,
            week => $"{week.OffencesPer1000Km:0.0}",
            week => $"infractions par 1000 km  ·  {week.PointsLost} point(s) perdu(s)"));
        Replace(TopEarners, BoardRows(board?.TopEarners, you,
            week => Messages.FormatMoney(week.Revenue),
            week => $"{week.Deliveries} livraison(s)"));
        Replace(LongestHauls, BoardRows(board?.LongestHauls, you,
            week => Messages.FormatKm(week.LongestKm),
            week => week.LongestRoute ?? string.Empty));
    }

    /// <summary>
    /// Ranks start at 1 in list order; the player's row is the one whose public id matches, and
    /// sample rows carry no id.
    /// </summary>
    private IEnumerable<BoardRow> BoardRows(IReadOnlyList<BoardEntry>? weeks, string? you,
        Func<BoardEntry, string> value, Func<BoardEntry, string> detail)
        => (weeks ?? Array.Empty<BoardEntry>()).Select((week, index) => new BoardRow(
            index + 1,
            BoardName(week),
            value(week),
            detail(week),
            week.PublicId == you,
            IsSample ? null : week.PublicId,
            null,
            Messages.BoardLineMarks(week)));

    /// <summary>
    /// The company tag goes in brackets after the name, then the permit mark when there is one.
    /// </summary>
    public static string BoardName(BoardEntry week)
    {
        var name = week.CompanyTag is { Length: > 0 } tag ? week.Name + " [" + tag + "]" : week.Name;
        var mark = Messages.PermitMark(week.Permit);
        return mark is { Length: > 0 } ? name + "  " + mark : name;
    }

    /// <summary>
    /// Clears then adds, so the bound collection raises one reset and one add per item.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }
}
