/*
 * Drives an in-game drawer overlay: it loads the overlay settings from an OverlayStore, mirrors
 * them into the choice lists the panel binds to, and funnels every edit through Change, which
 * normalizes, saves, refreshes the choices and restarts the auto-close countdown. Opening the
 * drawer binds the Logbook, reads the server line at once and then every 5 s, and asks for server
 * watching. Closing ends tablet mode, stops those timers and unbinds the Logbook 600 ms later.
 * Each live telemetry read from the journal decides the reminder beep, lets an active tablet
 * follow the speed, and rebuilds the driving panels while open. Tablet presses ask TabletMode for
 * an action, and ApplyTablet turns it into a message, property raises and a focus request.
 */
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Overlay;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.App.ViewModels;

public sealed class OverlayViewModel : ObservableObject
{
    /// <summary>
    /// Written to in Change on every settings edit, except while the journal shows sample data.
    /// </summary>
    private readonly OverlayStore _store;
    /// <summary>
    /// Decides on each live read whether a reminder beep is due; reset when the drawer closes.
    /// </summary>
    private readonly LogbookBeep _beep = new();
    /// <summary>
    /// Built with the hours-of-service action speed limit; its MaxKmh also feeds the tablet
    /// messages.
    /// </summary>
    private readonly TabletMode _tablet = new(JournalRules.BuiltIn.HoursOfService.ActionMaxKmh);
    private readonly JournalViewModel _journal;
    private readonly RewardsViewModel _rewards;
    /// <summary>
    /// Called once when the drawer opens and again on every server-line tick.
    /// </summary>
    private readonly Func<OverlayServerReading> _readServer;
    /// <summary>
    /// Called with true when the drawer opens and false when it closes.
    /// </summary>
    private readonly Action<bool> _watchServers;
    /// <summary>
    /// Optional; when null, beeps are still decided but nothing sounds, because every call uses
    /// ?.Invoke.
    /// </summary>
    private readonly Action<double>? _playBeep;
    /// <summary>
    /// Set by ReportTabletHotkey when the tablet key could not be registered; while set, it
    /// replaces the usual TabletNote.
    /// </summary>
    private string? _tabletProblem;
    private string? _tabletMessage;
    /// <summary>
    /// One-shot timer: it clears TabletMessage 5 s after the last Start. Callers Stop then Start
    /// it, so each new message gets its full 5 s.
    /// </summary>
    private readonly DispatcherTimer _tabletNotice = new() { Interval = TimeSpan.FromSeconds(5) };
    private OverlaySettings _settings;
    private bool _isOpen;
    private bool _isInteractive;
    private bool _isEditLatched;
    private bool _isSettingsOpen;
    /// <summary>
    /// Recomputed in Refresh from the journal's consent and identity.
    /// </summary>
    private bool _isLogbookReady;
    /// <summary>
    /// True from opening until the unbind timer fires after a close; Logbook is exposed only while
    /// it and _isLogbookReady both hold.
    /// </summary>
    private bool _isBound;
    /// <summary>
    /// Its interval is set in Touch from AutoCloseSeconds, just before each start.
    /// </summary>
    private readonly DispatcherTimer _autoClose = new();
    private readonly static TimeSpan ServerLineEvery = TimeSpan.FromSeconds(5);
    private readonly DispatcherTimer _serverLine = new(DispatcherPriority.Background)
    {
        Interval = ServerLineEvery,
    };
    /// <summary>
    /// Runs at background priority so the pending unbind waits behind the closing animation's work.
    /// </summary>
    private readonly DispatcherTimer _unbind = new(DispatcherPriority.Background)
    {
        Interval = TimeSpan.FromMilliseconds(600),
    };
    /// <summary>
    /// The least time between two company refreshes started by RefreshCompanyIfShown.
    /// </summary>
    private readonly static TimeSpan CompanyRefreshEvery = TimeSpan.FromMinutes(1);

    // A game fine we could not assign, said as it will show up, then taken down.
    private readonly DispatcherTimer _finesNoticeTimer = new() { Interval = FinesNoticeFor };
    /// <summary>
    /// Static initializers run before any instance exists, so _finesNoticeTimer above gets its 30 s
    /// interval even though this field is declared after it.
    /// </summary>
    public static readonly TimeSpan FinesNoticeFor = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Starts at the default value, so the first eligible company page triggers a refresh at once.
    /// </summary>
    private DateTimeOffset _companyRefreshedAt;
    /// <summary>
    /// Set by ReportHotkey; while non-null it replaces HotkeyNote.
    /// </summary>
    private string? _hotkeyProblem;
    private EnRouteView _enRoute;
    private JournalTodayView _journalToday;
    private RewardsTodayView _rewardsToday;
    private OverlayServerView _server;
    private string? _finesNotice;

    /// <summary>
    /// Registers the commands and all event handlers here, so one instance is meant to live as long
    /// as the journal and rewards view models it listens to.
    /// </summary>
    public OverlayViewModel(
        OverlayStore store,
        JournalViewModel journal,
        RewardsViewModel rewards,
        Func<OverlayServerReading> readServer,
        Action<bool> watchServers,
        Action<double>? playBeep = null)
    {
        _store = store;
        _journal = journal;
        _rewards = rewards;
        _readServer = readServer;
        _watchServers = watchServers;
        _playBeep = playBeep;
        _settings = store.Load();
        // Empty placeholder views until the first Refresh, which runs when the drawer opens.
        _enRoute = OverlayData.EnRoute(null, false, null, 0);
        _journalToday = OverlayData.JournalToday(null, JournalRules.BuiltIn.Week, DateTimeOffset.Now, false, tripsShown: 3);
        _rewardsToday = OverlayData.RewardsToday(null, false, null);
        _server = OverlayData.Server(null);

        // Only data kinds become toggleable panels, and each choice routes to TogglePanel.
        PanelChoices = OverlayLayout.Kinds
            .Where(kind => kind.IsData)
            .Select(kind => new OverlayChoice(kind.Id, kind.Title, kind.Description, TogglePanel))
            .ToList();
        // The keys must spell DrawerSide member names: ChooseSide parses them with Enum.Parse, and
        // FillChoices compares them with Side.ToString().
        SideChoices =
        [
            new OverlayChoice("Right", "La droite", null, ChooseSide),
            new OverlayChoice("Left", "La gauche", null, ChooseSide),
            new OverlayChoice("Top", "Le haut", null, ChooseSide),
            new OverlayChoice("Bottom", "Le bas", null, ChooseSide),
        ];
        // The keys must match the switches in ToggleOption and FillChoices; an unknown key would
        // toggle nothing and always show unselected.
        OptionChoices =
        [
            new OverlayChoice("StayOpen", "Rester ouvert (sinon, ça se referme tout seul)", null, ToggleOption),
            new OverlayChoice("ShowTabWhenClosed", "Montrer la languette même fermé", null, ToggleOption),
            new OverlayChoice("HideFromCapture", "Cacher de mon stream (OBS, Discord ne le voient pas)", null, ToggleOption),
            new OverlayChoice(
                "BeepEnabled",
                "Bip de rappel en roulant",
                "Un petit bip régulier tant que les pages du Logbook sont ouvertes et que tu roules : ferme-les.",
                ToggleOption),
            new OverlayChoice(
                "CtrlHoldEnabled",
                "Ctrl maintenu ouvre le mode tablette",
                "Arrêté, garde Ctrl enfoncé seul une demi-seconde : le Logbook prend la souris. Décoche si Ctrl te sert dans le jeu.",
                ToggleOption),
        ];

        // Every page id needs an entry in DockIcons, because the dictionary indexer throws on a
        // missing key while the constructor runs.
        Pages = OverlayLogbook.Pages
            .Select(page => new OverlayPageTab(page, DockIcons[page.Id], SelectPage))
            .ToList();

        CloseCommand = new RelayCommand(Close);
        ToggleCommand = new RelayCommand(Toggle);
        ToggleSettingsCommand = new RelayCommand(() => IsSettingsOpen = !IsSettingsOpen);
        CloseSettingsCommand = new RelayCommand(() => IsSettingsOpen = false);
        // The hotkey moves one preset back or forward; unlike the tablet key, nothing here checks
        // for a collision with the tablet key.
        PreviousKeyCommand = new RelayCommand(() => ChangeHotkey(_settings.Hotkey.Step(-1)));
        NextKeyCommand = new RelayCommand(() => ChangeHotkey(_settings.Hotkey.Step(1)));
        PreviousTabletKeyCommand = new RelayCommand(() => ChangeTabletHotkey(-1));
        NextTabletKeyCommand = new RelayCommand(() => ChangeTabletHotkey(1));
        // Passes true so the host redraws after the layout returns to its defaults.
        ResetCommand = new RelayCommand(() => Change(OverlayLayout.ResetLayout(_settings), true));
        ToggleCompactCommand = new RelayCommand(ToggleCompact);
        // Runs after the choice lists and Pages exist so their selection marks match the loaded
        // settings.
        FillChoices();
        // The conditions are checked again at fire time, because the drawer may have turned
        // interactive or opened its settings since Touch started the countdown.
        _autoClose.Tick += (_, _) =>
        {
            _autoClose.Stop();
            if (IsOpen && !_settings.StayOpen && !IsInteractive && !IsSettingsOpen)
            {
                Close();
            }
        };
        // Each tick replaces Server with a fresh reading; the setter raises only when the view
        // differs.
        _serverLine.Tick += (_, _) => Server = OverlayData.Server(_readServer());
        // Unbinds only if the drawer is still shut. Reopening within the 600 ms stops this timer
        // and sets _isBound again anyway.
        _unbind.Tick += (_, _) =>
        {
            _unbind.Stop();
            if (!IsOpen && _isBound)
            {
                _isBound = false;
                Raise(nameof(Logbook));
                Raise(nameof(HasLogbook));
            }
        };
        _tabletNotice.Tick += (_, _) =>
        {
            _tabletNotice.Stop();
            TabletMessage = null;
        };
        journal.LiveRead += OnLiveRead;
        // Persists the chosen driver record so reopening restores it; saving is skipped when the
        // key is already stored.
        journal.DriverFile.Chosen += chosen =>
        {
            if (chosen.Key != _settings.LogbookDriverFile)
            {
                Change(_settings with { LogbookDriverFile = chosen.Key }, false);
            }
        };
        // Forwards ranking-notice changes only while open; opening raises all four anyway, so
        // changes made while closed are caught up then.
        journal.PropertyChanged += (_, change) =>
        {
            if (IsOpen && change.PropertyName is nameof(JournalViewModel.HasRankingNotice) or
                nameof(JournalViewModel.RankingNoticeHeadline) or
                nameof(JournalViewModel.RankingNoticeWhy) or
                nameof(JournalViewModel.RankingNoticeHeadlineEn))
            {
                Raise(change.PropertyName);
            }
        };
        // Duty mode is an input to IsPanelShown, so a mode change also asks the host to redo the
        // layout.
        journal.Duty.ModeChanged += () =>
        {
            Raise(nameof(IsDutyModeOn));
            LayoutChanged?.Invoke();
        };
        journal.Duty.PropertyChanged += (_, change) =>
        {
            // A null or empty property name means every property changed, so the hint is re-raised
            // in that case too.
            if (change.PropertyName is nameof(DutyViewModel.HasStart) or null or "")
            {
                Raise(nameof(ShowsStartClickHint));
            }
        };
        // Rewards are remapped only while open; the Refresh done on opening covers anything
        // missed.
        rewards.PropertyChanged += (_, change) =>
        {
            if (IsOpen && change.PropertyName is nameof(RewardsViewModel.Me) or nameof(RewardsViewModel.PlayLine) or null or "")
            {
                RewardsToday = MapRewards();
            }
        };
    }

    public event Action? LayoutChanged;
    public event Action? HotkeyChanged;
    public event Action? NavigationKeysChanged;
    public event Action<int>? ScrollRequested;
    public event Action? PageShown;
    public event Action<TabletAction>? TabletFocusRequested;
    public event Action? TabletHotkeyChanged;

    public OverlaySettings Settings => _settings;
    public DutyViewModel Duty => _journal.Duty;
    public bool IsDutyModeOn => _journal.Duty.IsModeOn;

    // Whether a panel shows, without building the drawer: the hotkey asks
    // this before every press.
    public bool IsPanelShown(string id) => OverlayLayout.IsShown(_settings, id, IsDutyModeOn);

    /// <summary>
    /// The same test as WantsNavigationKeys: open, enabled, and the logbook panel visible.
    /// </summary>
    private bool LogbookShown =>
        IsOpen && _settings.Enabled && OverlayLayout.PanelOf(_settings, "logbook").Visible;

    public bool BeepEnabled => _settings.BeepEnabled;

    // Loudness of the beep, 0.3 quiet to 1 full : the panel slider binds
    // here. Every move saves and beeps once at the new level, to hear it.
    public double BeepVolume
    {
        get => _settings.BeepVolume;
        set
        {
            // Moves under 0.01 are ignored. The stored value is rounded to two places, so 0.456 is
            // saved as 0.46 and the test beep plays at 0.46.
            if (Math.Abs(value - _settings.BeepVolume) >= 0.01)
            {
                Change(_settings with { BeepVolume = Math.Round(value, 2) }, false);
                // Raised here because Change does not raise BeepVolume itself.
                Raise(nameof(BeepVolume));
                _playBeep?.Invoke(_settings.BeepVolume);
            }
        }
    }
    public bool IsTabletActive => _tablet.IsActive;
    public string TabletHotkeyText => _settings.TabletHotkey.Display;
    public string TabletTitle => "Mode tablette";
    /// <summary>
    /// The hold time goes into the note only when Ctrl hold is on; otherwise null is passed.
    /// </summary>
    public string TabletNote =>
        _tabletProblem
        ?? Messages.OverlayTabletNote(
            _settings.TabletHotkey.Display,
            _tablet.MaxKmh,
            _settings.CtrlHoldEnabled ? CtrlHold.DefaultHold.TotalSeconds : null);
    public bool HasTabletProblem => _tabletProblem is not null;

    // The starting banner's hint: click first, then the hotkey, while a
    // start is declared but no tablet is up yet. Without a start there is
    // no click to make, so the asking stays out of the way.
    public string StartClickHint =>
        Messages.DutyStartTabletHint(_settings.TabletHotkey.Display, _tablet.MaxKmh);

    /// <summary>
    /// Raised again whenever the tablet state or the duty start changes.
    /// </summary>
    public bool ShowsStartClickHint => _journal.Duty.HasStart && !IsTabletActive;

    // Said in the panel, under the start line : the hotkey refused.
    public string? TabletMessage
    {
        get => _tabletMessage;
        private set
        {
            if (Set(ref _tabletMessage, value))
            {
                Raise(nameof(HasTabletMessage));
            }
        }
    }

    public bool HasTabletMessage => _tabletMessage is not null;

    // A game fine the job could not assign, said as it will reach the
    // driver. Empty unless there is something to say.
    public string? FinesNotice
    {
        get => _finesNotice;
        private set
        {
            if (Set(ref _finesNotice, value))
            {
                Raise(nameof(HasFinesNotice));
            }
        }
    }

    public bool HasFinesNotice => _finesNotice is not null;

    /// <summary>
    /// Does nothing while the overlay is disabled. Otherwise it opens the drawer if needed,
    /// restarts the auto-close countdown and restarts the 30 s notice timer. Removing the handler
    /// before adding it keeps exactly one subscription however many times this runs.
    /// </summary>
    public void ShowFinesOff(int delayHours)
    {
        if (!_settings.Enabled)
        {
            return;
        }

        FinesNotice = Messages.FinesOffOverGame(delayHours);
        if (!IsOpen)
        {
            Open();
        }
        Touch();
        _finesNoticeTimer.Stop();
        _finesNoticeTimer.Tick -= HideFinesNotice;
        _finesNoticeTimer.Tick += HideFinesNotice;
        _finesNoticeTimer.Start();
    }

    /// <summary>
    /// Goes through the same path as the timer tick, so the timer is stopped too.
    /// </summary>
    public void ClearFinesNotice() => HideFinesNotice(null, EventArgs.Empty);

    private void HideFinesNotice(object? sender, EventArgs e)
    {
        _finesNoticeTimer.Stop();
        FinesNotice = null;
    }

    public bool HasRankingNotice => _journal.HasRankingNotice;
    public string RankingNoticeHeadline => _journal.RankingNoticeHeadline;
    public string RankingNoticeWhy => _journal.RankingNoticeWhy;
    public string RankingNoticeHeadlineEn => _journal.RankingNoticeHeadlineEn;

    public ICommand PreviousTabletKeyCommand { get; }
    public ICommand NextTabletKeyCommand { get; }

    // The hotkey, same press as the overlay's. What Ctrl asked and the app
    // decided, the tablet drawn. A press while the tablet stays only
    // refuses : the game is on the tablet, and the press still answers in
    // the game.
    public void PressTablet()
    {
        if (!_settings.Enabled)
        {
            return;
        }
        if (!IsOpen)
        {
            Open();
        }
        ApplyTablet(_tablet.Hotkey(_journal.CurrentLive is null
            ? null
            : Math.Abs(_journal.CurrentLive.SpeedKmh), LogbookShown));
    }

    /// <summary>
    /// Escape goes to TabletMode whatever the overlay settings say.
    /// </summary>
    public void TabletEscape() => ApplyTablet(_tablet.Escape());

    public bool IsCtrlHoldEnabled => _settings.Enabled && _settings.CtrlHoldEnabled;

    // Ctrl alone for the hold : only the app decides, the game gets the
    // keystroke back.
    public void HoldCtrl()
    {
        // Ignored unless both the overlay and the Ctrl-hold option are on.
        if (IsCtrlHoldEnabled)
        {
            ApplyTablet(_tablet.CtrlHeld(_journal.CurrentLive is null
                ? null
                : Math.Abs(_journal.CurrentLive.SpeedKmh), LogbookShown));
        }
    }

    // The tablet gave the game its focus back the way it can know : by
    // itself, which only escaping does, or through the overlay. Without
    // the first, the tablet would stay empty and mute after both.
    public void TabletFocusLeft(bool hadFocus)
    {
        ApplyTablet(_tablet.FocusLeft());
        // When the overlay did not hold focus, the refusal message is shown for the usual 5 s.
        if (!hadFocus)
        {
            TabletMessage = Messages.OverlayTabletRefused(_settings.TabletHotkey.Display);
            _tabletNotice.Stop();
            _tabletNotice.Start();
        }
    }

    // What the drawer says of it, and why the driving feed cares.
    private void ApplyTablet(TabletAction action)
    {
        // Only these four actions change anything; any other action returns before raising or
        // requesting focus.
        switch (action)
        {
            case TabletAction.FocusLogbook:
                TabletMessage = "Mode tablette : la flèche est sur le Logbook, tout à la souris. «\u00A0Rendre le jeu\u00A0», Échap ou la même touche te rend le jeu.";
                break;
            case TabletAction.TooFast:
                TabletMessage = Messages.OverlayTabletTooFast(_tablet.MaxKmh);
                break;
            case TabletAction.FocusGame:
            case TabletAction.Released:
                TabletMessage = null;
                break;
            default:
                return;
        }
        // TooFast only shows its message: no focus request goes out, and the tablet properties are
        // not raised.
        if (action is not TabletAction.TooFast)
        {
            Raise(nameof(IsTabletActive));
            Raise(nameof(ShowsStartClickHint));
            TabletFocusRequested?.Invoke(action);
        }
        // Restarting here gives each new message a fresh 5 s before it clears.
        if (TabletMessage is not null)
        {
            _tabletNotice.Stop();
            _tabletNotice.Start();
        }
    }

    // Yields above the game when it was slow to notice its own stop.
    private void EndTablet()
    {
        // Does nothing when the tablet is inactive, so a close without tablet mode raises nothing
        // and requests no focus.
        if (!_tablet.IsActive)
        {
            return;
        }
        _tablet.Reset();
        TabletMessage = null;
        Raise(nameof(IsTabletActive));
        Raise(nameof(ShowsStartClickHint));
        TabletFocusRequested?.Invoke(TabletAction.FocusGame);
    }

    /// <summary>
    /// The host reports whether registering the tablet key worked; a failure names the key in the
    /// note.
    /// </summary>
    public void ReportTabletHotkey(bool registered)
    {
        _tabletProblem = registered
            ? null
            : Messages.OverlayTabletHotkeyTaken(_settings.TabletHotkey.Display);
        Raise(nameof(TabletNote));
        Raise(nameof(HasTabletProblem));
    }

    private void ChangeTabletHotkey(int direction)
    {
        var tablet = _settings.TabletHotkey.Step(direction);
        // Skips presets that clash with the overlay hotkey. The loop is bounded by the preset
        // count, so it ends even if every preset clashes.
        for (var tries = 0; tablet.Collides(_settings.Hotkey) && tries < OverlayHotkey.Presets.Count; tries++)
        {
            tablet = tablet.Step(direction);
        }
        Change(_settings with { TabletHotkey = tablet }, false);
        // Raised after saving, so listeners read the new key from Settings.
        TabletHotkeyChanged?.Invoke();
        Raise(nameof(TabletHotkeyText));
        Raise(nameof(TabletNote));
        Raise(nameof(StartClickHint));
    }

    /// <summary>
    /// With no snapshot, the beep sees speed 0 but the tablet sees null, an unknown speed. The beep
    /// counts only while the full Logbook (not compact) is shown, and only an active tablet follows
    /// the speed.
    /// </summary>
    private void OnLiveRead(DateTimeOffset now, TelemetrySnapshot? live)
    {
        var speed = live is null ? 0 : Math.Abs(live.SpeedKmh);
        if (_beep.Take(now, speed, LogbookShown && !IsLogbookCompact, _settings.BeepEnabled))
        {
            _playBeep?.Invoke(_settings.BeepVolume);
        }
        if (_tablet.IsActive)
        {
            ApplyTablet(_tablet.Follow(live is null ? null : speed, LogbookShown));
        }
        RefreshIfOpen();
    }

    public bool IsSample => _journal.IsSample;
    public string SampleNotice => "EXEMPLE — rien ne vient de ton jeu";

    /// <summary>
    /// Setting the value it already has does nothing; each branch runs only on a real change.
    /// </summary>
    public bool IsOpen
    {
        get => _isOpen;
        private set
        {
            if (Set(ref _isOpen, value))
            {
                if (value)
                {
                    // Stopping a pending unbind first keeps a quick reopen from unbinding the
                    // Logbook it just bound.
                    _unbind.Stop();
                    _isBound = true;
                    // The day page and driver record are reset before Refresh so the first drawn
                    // data is today's.
                    _journal.DayPage.GoToToday();
                    _journal.DriverFile.Restore(_settings.LogbookDriverFile);
                    Refresh();
                    Raise(nameof(HasRankingNotice));
                    Raise(nameof(RankingNoticeHeadline));
                    Raise(nameof(RankingNoticeWhy));
                    Raise(nameof(RankingNoticeHeadlineEn));
                    // Read at once so the server line is not empty for the first 5 s.
                    Server = OverlayData.Server(_readServer());
                    _serverLine.Start();
                    _watchServers(true);
                    Touch();
                    RefreshCompanyIfShown();
                }
                else
                {
                    // The tablet ends first so the game gets its focus back before the drawer
                    // goes.
                    EndTablet();
                    _beep.Reset();
                    _autoClose.Stop();
                    _serverLine.Stop();
                    _watchServers(false);
                    IsSettingsOpen = false;
                    IsEditLatched = false;

                    // Keep the pages pumping a little while after the drawer
                    // closes : the animation is still running, and a binding
                    // flickering to nothing mid-fade throws.
                    _unbind.Start();
                }
                // On close _isBound is still true here, so Logbook stays until the unbind tick.
                Raise(nameof(Logbook));
                Raise(nameof(HasLogbook));
                Raise(nameof(WantsNavigationKeys));
                NavigationKeysChanged?.Invoke();
            }
        }
    }

    public bool IsInteractive
    {
        get => _isInteractive;
        set
        {
            // A real change restarts the auto-close countdown; the tick also refuses to close
            // while interactive.
            if (Set(ref _isInteractive, value))
            {
                Touch();
            }
        }
    }

    private bool _canMovePanels;
    public bool CanMovePanels
    {
        get => _canMovePanels;
        set => Set(ref _canMovePanels, value);
    }

    private ICommand? _tabletReturn;
    /// <summary>
    /// Created on first use; the return button hands the result to ApplyTablet like the hotkey.
    /// </summary>
    public ICommand TabletReturnCommand => _tabletReturn ??= new RelayCommand(() =>
        ApplyTablet(_tablet.ReturnButton()));
    public string TabletReturnText => "Rendre le jeu";

    public bool IsEditLatched
    {
        get => _isEditLatched;
        set => Set(ref _isEditLatched, value);
    }

    public bool IsSettingsOpen
    {
        get => _isSettingsOpen;
        set
        {
            if (Set(ref _isSettingsOpen, value))
            {
                Touch();
            }
        }
    }

    // Null while the drawer is unbound or the Logbook is not ready.
    public JournalViewModel? Logbook => _isBound && _isLogbookReady ? _journal : null;
    public bool HasLogbook => Logbook is not null;
    public string? LogbookNotice => _isLogbookReady
        ? null
        : "Active ton Logbook dans le lanceur pour voir tes données ici.";
    public bool ShowsLogbookNotice => !_isLogbookReady;
    public IReadOnlyList<OverlayPageTab> Pages { get; }
    public string CurrentPage => _settings.LogbookPage;
    public bool IsLogbookCompact => _settings.LogbookCompact;
    public string CompactToggleText => IsLogbookCompact ? "Logbook complet" : "Compact";
    public string CompactToggleHint => IsLogbookCompact
        ? "Ouvrir le Logbook complet (Ctrl+Alt+Entrée)"
        : "Plier le Logbook en bandeau compact pour rouler (Ctrl+Alt+Entrée)";
    public string KeysHint =>
        "Ctrl enfoncé : la souris  ·  Ctrl+Alt+← → : les pages  ·  Ctrl+Alt+↑ ↓ : défiler  ·  Ctrl+Alt+Page préc/suiv : le jour ou la période  ·  Ctrl+Alt+Entrée : compact";

    // Promises only what WantsNavigationKeys takes : the direction keys,
    // the return button and Read. The standing note shows what the drawer
    // combos do without anyone asking for it.
    public string NavNote =>
        "Dans le Logbook ouvert : Ctrl+Alt + les flèches tournent les pages et font défiler, Ctrl+Alt+Page préc/suiv change le jour ou la période, Ctrl+Alt+Entrée le plie. Ces touches ne sont prises au jeu que pendant que le Logbook est ouvert.";
    public string CompanyNote =>
        "Ta compagnie du dorlavan, comme le serveur de la communauté la connaît. Pour la gérer, ouvre le Logbook du lanceur.";
    public string NoOffenceText => "Dossier vierge : aucune infraction.";

    // Ctrl+Alt presses only count while the pages are shown to the driver :
    // elsewhere, the drawer passes them to the game untouched.
    public bool WantsNavigationKeys =>
        IsOpen && _settings.Enabled && OverlayLayout.PanelOf(_settings, "logbook").Visible;

    public OverlayServerView Server
    {
        get => _server;
        private set
        {
            if (value != _server)
            {
                _server = value;
                Raise(nameof(Server));
            }
        }
    }

    public ICommand ToggleCompactCommand { get; }

    /// <summary>
    /// Ignored unless the navigation keys are taken. Any accepted key restarts auto-close, even one
    /// that compact mode then ignores; in compact mode only the compact toggle acts.
    /// </summary>
    public void Navigate(OverlayNavAction action)
    {
        if (!WantsNavigationKeys)
        {
            return;
        }
        Touch();
        switch (action)
        {
            case OverlayNavAction.ToggleCompact:
                ToggleCompact();
                break;
            case OverlayNavAction.PreviousPage:
            case OverlayNavAction.NextPage:
                if (!IsLogbookCompact)
                {
                    SelectPage(OverlayLogbook.Step(CurrentPage, action == OverlayNavAction.NextPage ? 1 : -1));
                }
                break;
            case OverlayNavAction.ScrollUp:
            case OverlayNavAction.ScrollDown:
                if (!IsLogbookCompact)
                {
                    ScrollRequested?.Invoke(action == OverlayNavAction.ScrollDown ? 1 : -1);
                }
                break;
            case OverlayNavAction.Previous:
            case OverlayNavAction.Next:
                if (!IsLogbookCompact)
                {
                    StepWithinPage(action == OverlayNavAction.Next ? 1 : -1);
                }
                break;
        }
    }

    // PageDown / PageUp : the other step of the page on screen - the day
    // on today, the period otherwise. Nothing where the page has none.
    private void StepWithinPage(int direction)
    {
        // Nothing happens while the Logbook is unbound or not ready.
        var logbook = Logbook;
        if (logbook is null)
        {
            return;
        }
        switch (OverlayLogbook.StepTargetOf(CurrentPage))
        {
            case OverlayStepTarget.Day:
            {
                var day = direction > 0 ? logbook.DayPage.NextDayCommand : logbook.DayPage.PreviousDayCommand;
                // The command's own CanExecute decides whether a next or previous day exists.
                if (day.CanExecute(null))
                {
                    day.Execute(null);
                }
                break;
            }
            case OverlayStepTarget.Period:
            {
                var periods = logbook.Books.Periods;
                // Index of the selected period, or -1 when none is selected. The selection changes
                // only when StepPeriod returns a valid index that differs from it.
                var current = periods.Select(period => period.IsSelected).ToList().IndexOf(true);
                var next = OverlayLogbook.StepPeriod(current, periods.Count, direction);
                if (next >= 0 && next != current)
                {
                    logbook.Books.SelectPeriodCommand.Execute(periods[next]);
                }
                break;
            }
        }
    }

    private void SelectPage(string id)
    {
        // Normalized first, so the comparison and the saved value use the canonical id.
        id = OverlayLogbook.Normalize(id);
        if (id == CurrentPage)
        {
            // Steering the record means going back to the roster, whatever the record
            // was last left on - the pager standing on two drivers at once read wrongly.
            if (id == "chauffeurs")
            {
                _journal.DriverFile.Reset();
            }
            return;
        }
        // Changing page is leaving the record, too.
        _journal.DriverFile.Reset();
        // The page is saved without a layout event; PageShown fires afterwards, so listeners see
        // the new CurrentPage.
        Change(_settings with { LogbookPage = id }, false);

        PageShown?.Invoke();
        RefreshCompanyIfShown();
    }

    // Company pages show server content : refresh it on their own terms,
    // at most once a minute, and ask again only because a page was shown
    // again. Off while the drawer is shut.
    private void RefreshCompanyIfShown()
    {
        // Only the two company pages refresh, only while open and not on sample data. For example:
        // a refresh at t = 0 s, the page shown again at 40 s is skipped, and shown again at 65 s
        // it refreshes.
        if (!IsOpen || IsSample || CurrentPage is not ("accueil" or "repartition")
            || DateTimeOffset.UtcNow - _companyRefreshedAt < CompanyRefreshEvery)
        {
            return;
        }
        _companyRefreshedAt = DateTimeOffset.UtcNow;
        // Started without awaiting, so page changes never wait on the server.
        _ = _journal.Community.RefreshMeAsync();
        _ = _journal.Community.RefreshBoardAsync(false);
    }

    /// <summary>
    /// Passes true so the host redraws the drawer at its new size.
    /// </summary>
    private void ToggleCompact() =>
        Change(_settings with { LogbookCompact = !_settings.LogbookCompact }, true);

    /// <summary>
    /// Path geometry for each page's dock icon, keyed by page id with ordinal, case-sensitive
    /// matching.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> DockIcons =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["accueil"] = "M3 11 L12 3 L21 11 M5 10 V21 H19 V10",
            ["carnet"] = "M3 5 H21 V19 H3 Z M3 14 H7 V9 H12 V16 H16 V11 H21",
            ["repartition"] = "M3 4 H21 V20 H3 Z M3 9.5 H21 M3 15 H21 M9 4 V20",
            ["chauffeurs"] = "M12 12 A4 4 0 1 0 12 4 A4 4 0 0 0 12 12 Z M4 21 C4 16 8 14 12 14 C16 14 20 16 20 21",
            ["camions"] = "M2 6 H14 V17 H2 Z M14 10 H19 L22 13 V17 H14 M6 20 A2 2 0 1 0 6 16 A2 2 0 0 0 6 20 Z M18 20 A2 2 0 1 0 18 16 A2 2 0 0 0 18 20 Z",
            ["livraisons"] = "M3 7 L12 3 L21 7 V17 L12 21 L3 17 Z M3 7 L12 11 L21 7 M12 11 V21",
            ["tresorerie"] = "M3 7 H21 V19 H3 Z M3 11 H21 M15 15 H18",
            ["prets"] = "M3 9 L12 3 L21 9 Z M5 10 V18 M10 10 V18 M14 10 V18 M19 10 V18 M3 21 H21",
        };

    // ---- Driving data panels (read-only, updated by the telemetry)

    public EnRouteView EnRoute
    {
        get => _enRoute;
        // Replaced only when the new view differs, so unchanged reads raise nothing.
        private set { if (value != _enRoute) { _enRoute = value; Raise(nameof(EnRoute)); } }
    }

    public JournalTodayView JournalToday
    {
        get => _journalToday;
        private set
        {
            // Compared field by field, with trips in order, rather than by reference, so
            // rebuilding an identical view raises nothing.
            if (!SameJournal(value, _journalToday))
            {
                _journalToday = value;
                Raise(nameof(JournalToday));
            }
        }
    }

    public RewardsTodayView RewardsToday
    {
        get => _rewardsToday;
        private set { if (value != _rewardsToday) { _rewardsToday = value; Raise(nameof(RewardsToday)); } }
    }

    // ---- Settings

    public IReadOnlyList<OverlayChoice> PanelChoices { get; }
    public IReadOnlyList<OverlayChoice> SideChoices { get; }
    public IReadOnlyList<OverlayChoice> OptionChoices { get; }

    public double Opacity
    {
        get => _settings.Opacity;
        set
        {
            // Same rule as BeepVolume: changes under 0.01 are ignored and values are rounded to
            // two places. The layout event goes out because opacity is drawn.
            if (Math.Abs(value - _settings.Opacity) >= 0.01)
            {
                Change(_settings with { Opacity = Math.Round(value, 2) }, true);
                Raise(nameof(Opacity));
            }
        }
    }

    public string HotkeyText => _settings.Hotkey.Display;
    public string HotkeyNote => _hotkeyProblem ?? Messages.OverlayHotkeyNote(_settings.Hotkey.Display);
    public bool HasHotkeyProblem => _hotkeyProblem is not null;
    public string AutoCloseNote => Messages.OverlayAutoClose(_settings.AutoCloseSeconds);
    public bool IsAutoClosing => !_settings.StayOpen;
    public string TabTip => Messages.OverlayTabTip(_settings.Hotkey.Display);

    public ICommand CloseCommand { get; }
    public ICommand ToggleCommand { get; }
    public ICommand ToggleSettingsCommand { get; }
    public ICommand CloseSettingsCommand { get; }
    public ICommand PreviousKeyCommand { get; }
    public ICommand NextKeyCommand { get; }
    public ICommand ResetCommand { get; }

    /// <summary>
    /// One entry point for the hotkey and the tab, whichever state the drawer is in.
    /// </summary>
    public void Toggle()
    {
        if (IsOpen)
        {
            Close();
            return;
        }
        Open();
    }

    public void Open() => IsOpen = true;
    public void Close() => IsOpen = false;

    public void Touch()
    {
        // Always stops the countdown. It restarts only when open and not set to stay open, using
        // the current AutoCloseSeconds; with 8 s, each Touch moves the close to 8 s after it.
        _autoClose.Stop();
        if (IsOpen && !_settings.StayOpen)
        {
            _autoClose.Interval = TimeSpan.FromSeconds(_settings.AutoCloseSeconds);
            _autoClose.Start();
        }
    }

    public void ReportHotkey(bool registered)
    {
        // The host reports whether the overlay hotkey registered; a failure names the key in
        // HotkeyNote.
        _hotkeyProblem = registered
            ? null
            : Messages.OverlayHotkeyTaken(_settings.Hotkey.Display);
        Raise(nameof(HotkeyNote));
        Raise(nameof(HasHotkeyProblem));
    }

    public void PlacePanel(string id, double x, double y, double scale, string monitor) =>
        Change(
            OverlayLayout.WithPlacement(_settings, id, panel =>
                panel with { X = x, Y = y, Scale = OverlayLayout.ClampScale(scale), Monitor = monitor }),
            false);

    private void RefreshIfOpen()
    {
        if (IsOpen)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Logbook properties are raised only when readiness flips. The panels are rebuilt on every
    /// call, and the journal state is withheld while not ready.
    /// </summary>
    public void Refresh()
    {
        // Ready only with both consent and identity.
        var ready = _journal.HasConsent && _journal.HasIdentity;
        if (ready != _isLogbookReady)
        {
            _isLogbookReady = ready;
            Raise(nameof(Logbook));
            Raise(nameof(HasLogbook));
            Raise(nameof(LogbookNotice));
            Raise(nameof(ShowsLogbookNotice));
        }
        EnRoute = OverlayData.EnRoute(
            _journal.CurrentLive,
            ready,
            _journal.WaitingJob,
            _journal.SpeedingToleranceKmh);
        JournalToday = OverlayData.JournalToday(
            ready ? _journal.LogbookState : null,
            _journal.Week,
            DateTimeOffset.Now,
            ready,
            tripsShown: 3);
        RewardsToday = MapRewards();
    }

    /// <summary>
    /// The rewards figures are passed only when rewards are available; consent and the status note
    /// are passed either way.
    /// </summary>
    private RewardsTodayView MapRewards() => OverlayData.RewardsToday(
        _rewards.IsAvailable ? _rewards.Me : null,
        _rewards.HasConsent,
        _rewards.StatusNote);

    private void TogglePanel(string id)
    {
        // Passes true so the host adds or removes the panel.
        Change(OverlayLayout.TogglePanel(_settings, id), true);
        if (id == "logbook")
        {
            // Ctrl+Alt only go to the game while the pages are shown.
            Raise(nameof(WantsNavigationKeys));
            NavigationKeysChanged?.Invoke();
        }
    }

    /// <summary>
    /// Enum.Parse throws on an unknown name; the only callers are SideChoices, whose keys are
    /// member names.
    /// </summary>
    private void ChooseSide(string side) =>
        Change(_settings with { Side = Enum.Parse<DrawerSide>(side) }, true);

    private void ToggleOption(string option)
    {
        // An unknown option leaves the settings as they are, though Change still saves them and
        // redraws.
        var settings = option switch
        {
            "StayOpen" => _settings with { StayOpen = !_settings.StayOpen },
            "ShowTabWhenClosed" => _settings with { ShowTabWhenClosed = !_settings.ShowTabWhenClosed },
            "HideFromCapture" => _settings with { HideFromCapture = !_settings.HideFromCapture },
            "BeepEnabled" => _settings with { BeepEnabled = !_settings.BeepEnabled },
            "CtrlHoldEnabled" => _settings with { CtrlHoldEnabled = !_settings.CtrlHoldEnabled },
            _ => _settings,
        };
        Change(settings, true);
    }

    private void ChangeHotkey(OverlayHotkey hotkey)
    {
        // Saved without a layout event; HotkeyChanged follows, so listeners read the new key from
        // Settings.
        Change(_settings with { Hotkey = hotkey }, false);
        HotkeyChanged?.Invoke();
        Raise(nameof(HotkeyText));
        Raise(nameof(HotkeyNote));
        Raise(nameof(TabTip));
    }

    private void Change(OverlaySettings settings, bool layout)
    {
        // Every stored value passes through Normalize, and sample sessions never reach the store.
        // Touch makes any settings edit postpone auto-close.
        _settings = OverlayLayout.Normalize(settings);
        if (!IsSample)
        {
            _store.Save(_settings);
        }
        FillChoices();
        Touch();
        if (layout)
        {
            LayoutChanged?.Invoke();
        }
    }

    private void FillChoices()
    {
        // Panel hints depend on the rewards' qualifying seconds and are rebuilt on each settings
        // change.
        foreach (var choice in PanelChoices)
        {
            choice.IsSelected = OverlayLayout.PanelOf(_settings, choice.Key).Visible;

            // The hint is the user's read of the moment, so it moves with
            // it: the required period, today. Re-asked on every settings
            // change, which is how it stays current.
            var kind = OverlayLayout.KindOf(choice.Key);
            if (kind is not null)
            {
                choice.Hint = OverlayLayout.DescriptionOf(kind, _rewards.QualifyingSeconds);
            }
        }
        foreach (var choice in SideChoices)
        {
            choice.IsSelected = choice.Key == _settings.Side.ToString();
        }
        foreach (var choice in OptionChoices)
        {
            choice.IsSelected = choice.Key switch
            {
                "StayOpen" => _settings.StayOpen,
                "ShowTabWhenClosed" => _settings.ShowTabWhenClosed,
                "HideFromCapture" => _settings.HideFromCapture,
                "BeepEnabled" => _settings.BeepEnabled,
                "CtrlHoldEnabled" => _settings.CtrlHoldEnabled,
                _ => false,
            };
        }
        Raise(nameof(BeepEnabled));
        Raise(nameof(TabletNote));
        foreach (var tab in Pages)
        {
            tab.IsSelected = tab.Id == _settings.LogbookPage;
        }
        Raise(nameof(IsAutoClosing));
        Raise(nameof(AutoCloseNote));
        Raise(nameof(CurrentPage));
        Raise(nameof(ShowsLogbookNotice));
        Raise(nameof(IsLogbookCompact));
        Raise(nameof(CompactToggleText));
        Raise(nameof(CompactToggleHint));
    }

    /// <summary>
    /// Trips are compared with SequenceEqual, so a change in order counts as a different journal.
    /// </summary>
    private static bool SameJournal(JournalTodayView a, JournalTodayView b) =>
        a.Deliveries == b.Deliveries && a.DeliveredKm == b.DeliveredKm &&
        a.Revenue == b.Revenue && a.Charges == b.Charges && a.Note == b.Note &&
        a.Trips.SequenceEqual(b.Trips);

    public void OpenForCapture(string mode, string? page)
    {
        // A page of "chauffeurs:abc" becomes page "chauffeurs" with driver "abc". A colon at index
        // 0, or no colon, leaves the whole string as the page.
        string? driver = null;
        var divider = page?.IndexOf(':');
        if (divider is > 0)
        {
            driver = page![(divider.Value + 1)..];
            page = page[..divider.Value];
        }
        if (page is not null || mode == "compact")
        {
            // Written straight to _settings rather than through Change, so nothing is saved, no
            // layout event is raised and auto-close is not restarted. A page given without a
            // driver lands on the roster, and any mode other than "compact" shows the full
            // Logbook.
            _settings = OverlayLayout.Normalize(_settings with
            {
                LogbookPage = page ?? _settings.LogbookPage,
                LogbookCompact = mode == "compact",
                LogbookDriverFile = driver ?? (page is null
                    ? _settings.LogbookDriverFile
                    : DriverFileState.Roster.Key),
            });
            FillChoices();
        }
        // The flags are set after opening, so edit latch and settings reflect the requested mode
        // even though opening reset them.
        Open();
        IsEditLatched = mode == "edit";
        IsSettingsOpen = mode == "settings";
    }
}
