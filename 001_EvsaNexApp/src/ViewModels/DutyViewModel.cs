using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Mode Logbook : ma journée par boutons. Feeds the duty day from the live
/// telemetry and rebuilds the duty card for the pane, at most once a second
/// unless something changed.
/// </summary>
public sealed class DutyViewModel : ObservableObject
{
    private static readonly TimeSpan RebuildEvery = TimeSpan.FromSeconds(1);

    /// <summary>The state fingerprint of the last built card, so an unchanged frame is skipped.</summary>
    private string _fingerprint = string.Empty;

    private readonly Func<Logbook> _logbook;
    private readonly Func<DateTimeOffset> _now;
    private readonly Action _changed;
    private readonly Func<bool> _isSample;
    private TelemetrySnapshot? _live;
    private DateTimeOffset _builtAt;
    private DutyCardView? _card;
    private DateTimeOffset _eventsFrom;

    public ObservableCollection<DutyButtonView> Buttons { get; } = new();
    public ObservableCollection<DutyStepView> Steps { get; } = new();
    public ObservableCollection<DutyGaugeRow> Gauges { get; } = new();
    public ObservableCollection<DutyLogRow> Recent { get; } = new();
    public ObservableCollection<DutyBand> Bands { get; } = new();

    /// <summary>
    /// Fires when the mode is switched or the day is reset.
    /// </summary>
    public event Action? ModeChanged;

    /// <summary>Fires when the panel&apos;s level actually CHANGES;
    /// the shell raises the window once, not on every rebuild.</summary>
    public event Action? ClockLevelChanged;

    public DutyViewModel(Func<Logbook> logbook,
        Func<DateTimeOffset> now, Action changed,
        Func<bool> isSample)
    {
        _logbook = logbook;
        _now = now;
        _changed = changed;
        _isSample = isSample;
        PressCommand = new RelayCommand<DutyAction>(Press);
        StartCommand = new RelayCommand(() => Press(DutyAction.StartDay));
        DismissNoticeCommand = new RelayCommand(() => Notice = null);
        // The first build is forced so every bound property has a card behind it from the start.
        Rebuild(true);
    }

    private DutyDay Day => _logbook().Duty;

    /// <summary>Switches the duty mode on or off; events from before the
    /// switch are ignored.</summary>
    public bool IsModeOn
    {
        get => Day.State.IsModeOn;
        set
        {
            if (value == Day.State.IsModeOn)
                return;
            var now = _now();
            Day.SetMode(value, now);
            // Marks the switch moment; job and fine events stamped at or before it are ignored
            // from now on.
            _eventsFrom = now;
            if (!value)
                Notice = null;
            // Offences are taken into the logbook only for a real day, never while a sample is
            // shown.
            if (!_isSample())
                _logbook().TakeDutyOffences();
            _changed();
            Rebuild(true);
            ModeChanged?.Invoke();
            Raise(nameof(IsModeOn));
        }
    }

    /// <summary>What this mode is, in two words; the heading names the screen.</summary>
    public string ModeLabel => "Mode Logbook : ma journée par boutons";

    public string Title => "JOURNÉE DU CHAUFFEUR";

    /// <summary>
    /// Said once, where a duty constraint would otherwise feel like a
    /// verified rule.
    /// </summary>
    public string NotSeenInGame => "Pas encore vu dans le jeu : à confirmer avec tes captures.";

    public string JournalTitle => "Journal de la journée";

    public ICommand PressCommand { get; }

    public ICommand DismissNoticeCommand { get; }

    // ---- last build -------------------------------------------------

    public string StatusText => _card?.StatusText ?? string.Empty;

    /// <summary>The card&apos;s status.</summary>
    public DutyStatus Status => _card?.Status ?? DutyStatus.Rest;

    /// <summary>Phase words in two columns — game time
    /// left, real time right.</summary>
    public string PhaseText => _card?.PhaseText ?? string.Empty;

    /// <summary>What is asked of the driver now.</summary>
    public string Guide => _card?.Guide ?? string.Empty;

    /// <summary>The next day&apos;s line, when the card has one.</summary>
    public string? NextDay => _card?.NextDay;
    public bool HasNextDay => NextDay != null;

    public bool HasGame => _card?.HasGame ?? false;
    public string BadgeText => _card?.BadgeText ?? string.Empty;
    public bool IsBadgeGreen => _card?.IsBadgeGreen ?? false;
    public bool IsBadgeWaiting => _card?.IsBadgeWaiting ?? false;

    private string? _notice;

    /// <summary>The last press asked for something not possible now, and says
    /// so instead of recording nothing.</summary>
    public string? Notice
    {
        get => _notice;
        private set
        {
            if (Set(ref _notice, value))
                Raise(nameof(HasNotice));
        }
    }
    public bool HasNotice => Notice != null;

    /// <summary>
    /// The start row, drawn only while the card asks for it — otherwise it
    /// stays hidden.
    /// </summary>
    public bool HasStart => _card?.Start.IsShown ?? false;
    /// <summary>Whether the start row can be pressed now.</summary>
    public bool IsStartEnabled => _card?.Start.IsEnabled ?? false;
    public string StartLabel => _card?.Start.Label ?? string.Empty;
    public string StartText => _card?.Start.Text ?? string.Empty;
    public string StartTitle => "JOURNÉE DU CHAUFFEUR";

    /// <summary>Signs Start the day or its timestamp, whichever the window asks for.</summary>
    public ICommand StartCommand { get; }

    /// <summary>Whether the card has steps to draw.</summary>
    public bool HasSteps => Steps.Count > 0;

    public double GridStartHour => _card?.Grid.StartHour ?? 0;
    public double GridHours => _card?.Grid.Hours ?? 6;
    /// <summary>Now on the lane, or -1 once the lane has stopped.</summary>
    public double GridNow => _card?.Grid.NowFraction ?? -1;
    // ---- the luminous panel -----------------------------------------

    public string ClockText => _card?.Clock.Text ?? "—";
    public string ClockDetail => _card?.Clock.Detail ?? string.Empty;
    public double ClockUsed => _card?.Clock.UsedFraction ?? 0;
    /// <summary>False until the card&apos;s clock has a day.</summary>
    public bool HasClockDay => _card?.Clock.HasDay ?? false;
    public GaugeLevel ClockLevel => ToGauge(_card?.Clock.Level ?? DutyLevel.Good);
    /// <summary>
    /// With no card, Level is null, which differs from Good; the _card check keeps the warning off
    /// until a card exists.
    /// </summary>
    public bool IsClockWarning => _card?.Clock.Level != DutyLevel.Good
                                  && _card != null;
    /// <summary>The panel&apos;s heading.</summary>
    public string PanelTitle => "Temps de conduite restant";

    // ---- frames -----------------------------------------------------

    /// <summary>
    /// Folds the live snapshot into the day and rebuilds the card when it
    /// changed, or once a second.
    /// </summary>
    public void Feed(TelemetrySnapshot? live, DateTimeOffset now,
        Func<bool>? isGameClosed = null)
    {
        _live = live;
        // The live snapshot is still kept while a sample is shown, so a later press or event uses
        // the latest reading; the day itself is never fed.
        if (_isSample())
            return;
        var day = Day;
        bool changed = false;
        // Only without a snapshot and with a closed-game check supplied; FollowNoGame decides
        // whether driving ends, and a false result leaves the frame unchanged.
        if (day.State.IsModeOn && live == null && isGameClosed != null
            && day.FollowNoGame(now, isGameClosed))
        {
            // Leaving the game ends driving.
            changed = true;
            _changed();
        }
        if (day.State.IsModeOn && live != null)
        {
            // Fingerprint taken before Take so a reading that only moves the clock does not count
            // as a change; a new offence taken from the logbook counts even when the state looks
            // the same.
            string before = Fingerprint(day.State);
            day.Take(DutyReading.From(live, now));
            if (_logbook().TakeDutyOffences() || Fingerprint(day.State) != before)
            {
                changed = true;
                _changed();
            }
        }
        // A change rebuilds at once; otherwise the card is rebuilt at most once per RebuildEvery,
        // so a quiet stream of frames redraws about once a second.
        if (changed || now - _builtAt >= RebuildEvery)
            Rebuild(false);
    }

    public void OnJobStarted(TelemetryEvent entry)
    {
        var day = Day;
        // Events at or before _eventsFrom are dropped, so a job or fine replayed from before the
        // mode switch or reset is not written into the day; an event stamped exactly at the switch
        // is dropped too.
        if (_isSample() || !day.State.IsModeOn || _live == null
            || entry.Wall <= _eventsFrom)
            return;
        day.TakeJob(DutyReading.From(_live, _now()),
            entry.Text("cargo"), entry.Text("sourceCity"),
            entry.Text("destinationCity"));
        _changed();
        Rebuild(true);
    }

    public void OnFined(TelemetryEvent entry)
    {
        var day = Day;
        if (_isSample() || !day.State.IsModeOn || _live == null
            || entry.Wall <= _eventsFrom)
            return;
        day.TakeFine(DutyReading.From(_live, _now()),
            entry.Text("offence"), entry.Whole("amount"));
        _changed();
        Rebuild(true);
    }

    public void StartEventsAt(DateTimeOffset moment) => _eventsFrom = moment;

    /// <summary>Takes a new live snapshot, ignores the events from before
    /// now and rebuilds the card.</summary>
    public void Reset(TelemetrySnapshot? live = null)
    {
        _live = live;
        // Events from before the reset are ignored, as with a mode switch.
        _eventsFrom = _now();
        Notice = null;
        Rebuild(true);
        ModeChanged?.Invoke();
        Raise(nameof(IsModeOn));
    }

    private void Press(DutyAction action)
    {
        var day = Day;
        // A press with the mode off or no snapshot yet records nothing and leaves the notice as it
        // was.
        if (!day.State.IsModeOn || _live == null)
            return;
        var refusal = day.Act(action, DutyReading.From(_live, _now()));
        // A refused action shows its reason; an accepted one clears any earlier notice.
        Notice = refusal == DutyRefusal.None ? null : Messages.DutyRefusalText(refusal);
        if (!_isSample())
            _logbook().TakeDutyOffences();
        _changed();
        Rebuild(true);
    }

    /// <summary>
    /// The day&apos;s state that, when it changes, makes the card differ.
    /// Never the clock ticking.
    /// </summary>
    private static string Fingerprint(DutyDayState state)
        => string.Create(CultureInfo.InvariantCulture, $"{state.Phase}|{state.DayNumber}|{state.Lines.Count}|{state.Offences.Count}-{state.Offences.Count(offence => offence.IsVoided)}|{state.Defects.Count}|{state.Days.Count}|{(int)state.LightsSeen}|{state.EngineOffDone}|{state.AirOk}|{(int)state.EngineOffSeconds / 5}");

    private void Rebuild(bool force)
    {
        var now = _now();
        var card = DutyCard.Build(Day, _live, now);
        _builtAt = now;
        string fingerprint = Fingerprint(Day.State);
        // A timed rebuild is dropped only when both the fingerprint and every drawn field match,
        // so a frame where just the clock moved still redraws through Same.
        if (!force && _card != null && fingerprint == _fingerprint && Same(card, _card))
            return;
        _fingerprint = fingerprint;

        // The previous level is read before _card is replaced, so ClockLevelChanged fires only
        // when the level really moves, and also on the first build, where previous is null.
        var previous = _card?.Clock.Level;
        _card = card;
        Sync(Buttons, card.Buttons);
        Sync(Steps, card.Steps);
        Sync(Recent, card.Recent);
        Sync(Gauges, card.Gauges.Select(gauge => new DutyGaugeRow(
            gauge.Label, gauge.Value, gauge.Detail, gauge.Fraction,
            gauge.HasBar, ToGauge(gauge.Level))).ToList());
        Sync(Bands, card.Grid.Bands.Select(band => new DutyBand(
            band.From, band.To, band.Status)).ToList());
        Raise(nameof(StatusText));
        Raise(nameof(Status));
        Raise(nameof(PhaseText));
        Raise(nameof(Guide));
        Raise(nameof(NextDay));
        Raise(nameof(HasNextDay));
        Raise(nameof(HasGame));
        Raise(nameof(BadgeText));
        Raise(nameof(IsBadgeGreen));
        Raise(nameof(IsBadgeWaiting));
        Raise(nameof(HasStart));
        Raise(nameof(IsStartEnabled));
        Raise(nameof(StartLabel));
        Raise(nameof(StartText));
        Raise(nameof(HasSteps));
        Raise(nameof(GridStartHour));
        Raise(nameof(GridHours));
        Raise(nameof(GridNow));
        Raise(nameof(ClockText));
        Raise(nameof(ClockDetail));
        Raise(nameof(ClockUsed));
        Raise(nameof(HasClockDay));
        Raise(nameof(ClockLevel));
        Raise(nameof(IsClockWarning));
        // IsModeOn is raised on every rebuild because its value comes from the day, which Feed and
        // the events can change outside the setter.
        Raise(nameof(IsModeOn));
        if (previous != card.Clock.Level)
            ClockLevelChanged?.Invoke();
    }

    /// <summary>Whether two cards draw the same.</summary>
    private static bool Same(DutyCardView a, DutyCardView b)
        => a.IsModeOn == b.IsModeOn
           && a.HasGame == b.HasGame
           && a.Status == b.Status
           && a.Guide == b.Guide
           && a.PhaseText == b.PhaseText
           && a.NextDay == b.NextDay
           && a.BadgeText == b.BadgeText
           && a.IsBadgeWaiting == b.IsBadgeWaiting
           && a.Start == b.Start
           && a.Clock == b.Clock
           && a.Grid.StartHour == b.Grid.StartHour
           && a.Grid.Hours == b.Grid.Hours
           && a.Grid.NowFraction.Equals(b.Grid.NowFraction)
           && a.Buttons.SequenceEqual(b.Buttons)
           && a.Steps.SequenceEqual(b.Steps)
           && a.Gauges.SequenceEqual(b.Gauges)
           && a.Recent.SequenceEqual(b.Recent)
           && a.Grid.Bands.SequenceEqual(b.Grid.Bands);

    /// <summary>Edits the collection in place so the fixed panel controls
    /// keep their layout between rebuilds.</summary>
    private static void Sync<T>(ObservableCollection<T> target, IReadOnlyList<T> items)
    {
        // Identical contents raise no collection events at all.
        if (target.SequenceEqual(items))
            return;
        if (target.Count == items.Count)
        {
            for (int index = 0; index < items.Count; index++)
                if (!EqualityComparer<T>.Default.Equals(target[index], items[index]))
                    target[index] = items[index];
            return;
        }
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }

    /// <summary>
    /// Any level other than Watch or Bad is drawn as Good.
    /// </summary>
    private static GaugeLevel ToGauge(DutyLevel level) => level switch
    {
        DutyLevel.Watch => GaugeLevel.Watch,
        DutyLevel.Bad => GaugeLevel.Bad,
        _ => GaugeLevel.Good
    };
}
