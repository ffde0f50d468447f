/*
 * Drives the Rankings page: it reads week, month and past-season boards from the community view
 * model, turns them into row, card, podium and filter collections, and keeps the page's texts in
 * the viewer's language. Open starts a load and a two-minute refresh timer, and Close stops the
 * timer. LoadAsync starts every read at once, and a counter lets only the latest call clear the
 * loading state. DecideOpeningAsync may move an automatically opened page from Week to Month.
 * Nearly every change calls Rebuild, either directly or through RequestRebuild, which merges many
 * requests into one dispatcher pass. Rebuild recomputes all bound state and raises the matching
 * property changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Boards;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The Rankings page: what is top, now and ever. Everything said here comes from
/// RankingsText, in the language the viewer chose.
/// </summary>
public sealed class RankingsViewModel : ObservableObject
{
    /// <summary>
    /// The side panel shows from this width up. Compact mode starts below 1400, so a width of 1450
    /// is neither compact nor wide enough for the panel.
    /// </summary>
    private const double SidePanelMinWidth = 1500;
    /// <summary>How often the open page re-reads its paths.</summary>
    private static readonly TimeSpan RefreshWhileOpen = TimeSpan.FromMinutes(2);
    /// <summary>
    /// LoadAsync asks for a new board without force only when the board is older than this.
    /// Reopening within 45 seconds reuses the board it already has.
    /// </summary>
    private static readonly TimeSpan FreshOnReopen = TimeSpan.FromSeconds(45);

    private readonly JournalViewModel _journal;
    private readonly CommunityViewModel _community;
    private readonly Func<AppSettings> _getSettings;
    private readonly Func<string> _communityName;
    /// <summary>
    /// The dispatcher of the thread that builds the view model. RequestRebuild posts its deferred
    /// Rebuild here.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    /// <summary>
    /// Each tick makes a forced reload while the page is open. A tick is skipped while a load is
    /// still running.
    /// </summary>
    private readonly DispatcherTimer _refresh = new() { Interval = RefreshWhileOpen };
    /// <summary>
    /// BuildText hands back this same instance when nothing changed. Rebuild compares references,
    /// so T is raised only when the text really changed.
    /// </summary>
    private RankingsText _text;
    private bool _isOpen;
    private bool _isLegendOpen;
    private bool _showSidePanel;
    /// <summary>
    /// The page starts on Week with the Distance list. Rebuild replaces the list with the period's
    /// first one when the period does not offer it.
    /// </summary>
    private RankingPeriod _period = RankingPeriod.Week;
    private RankingList _list = RankingList.Distance;
    /// <summary>
    /// Index into CompanySubs. CompanyRows uses 1 for earners, 2 for habits and any other value for
    /// distance.
    /// </summary>
    private int _companySub;
    /// <summary>
    /// The month board now shown and the filter key it was read for. MonthRows shows nothing when
    /// that key differs from the filter shown now.
    /// </summary>
    private PeriodBoard? _monthBoard;
    private string? _monthKey;
    /// <summary>
    /// Highlights from the last finished load. They feed the text facts in BuildText and the weekly
    /// podium in RebuildOwn.
    /// </summary>
    private WeekHighlights? _highlights;
    /// <summary>
    /// The viewer's own card and the id it was read for. RebuildOwn shows the card only while that
    /// id still equals YouId.
    /// </summary>
    private DriverCard? _ownCard;
    private string? _ownId;
    /// <summary>
    /// Why no card is shown. LoadOwnAsync sets it, and OwnMissing renders it.
    /// </summary>
    private OwnCardGap _ownGap;
    /// <summary>
    /// Set when the last month read failed. Rebuild shows the Unavailable notice on Month only once
    /// nothing is loading anymore.
    /// </summary>
    private bool _monthFailed;
    /// <summary>
    /// True only when there is no week board at all and the last board read failed. A stale board
    /// still counts as data.
    /// </summary>
    private bool _weekFailed;
    /// <summary>
    /// True from the start of a LoadAsync call until the latest call finishes. It also holds back
    /// timer ticks and the opening decision in OnBoardChanged.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Set while a Rebuild is queued on the dispatcher, so further requests add nothing.
    /// </summary>
    private bool _rebuildPending;
    /// <summary>
    /// Generation number of the latest LoadAsync. A call or own-card read whose number is no longer
    /// current drops its result.
    /// </summary>
    private int _loadAsk;
    // An automatic opening may put the page on Month when the week has no trip yet;
    // a period the viewer chooses ends it.
    private bool _autoOpening;
    /// <summary>
    /// True when the opening decision put the page on Month because the week was empty.
    /// WeekEmptyNote uses it, and an automatic reopen uses it to go back to Week.
    /// </summary>
    private bool _weekWasEmpty;
    /// <summary>
    /// Stops DecideOpeningAsync from running twice at once while its month reads are awaited.
    /// </summary>
    private bool _deciding;
    /// <summary>
    /// Below 1400 pixels the Month tab leaves out the season name. SetWidth keeps this flag.
    /// </summary>
    private bool _compact;
    /// <summary>
    /// The facts the cached text was built from. BuildText compares new facts with these using ==.
    /// </summary>
    private RankingsFacts? _textFacts;
    /// <summary>The filter key the month board is in flight for.</summary>
    private string? _monthAsking;

    /// <summary>
    /// Builds the view model and subscribes to community events. Every one of those handlers does
    /// nothing until the page is open, apart from the board handler and the rebuild requests it
    /// queues. It ends with one full Rebuild, so the bound collections are filled even before the
    /// first Open.
    /// </summary>
    public RankingsViewModel(JournalViewModel journal,
        CommunityViewModel community,
        Func<AppSettings> getSettings,
        Func<string> communityName)
    {
        _journal = journal;
        _community = community;
        _getSettings = getSettings;
        _communityName = communityName;
        // _text is still null here, so BuildText cannot use a cached text and always builds one.
        _text = BuildText();

        // The titles start empty and RebuildTabs sets them. It selects tab i when i equals
        // (int)_period, so this order must follow the order of the RankingPeriod values.
        PeriodTabs =
        [
            new PageChoice("week", string.Empty),
            new PageChoice("month", string.Empty),
            new PageChoice("past", string.Empty),
        ];
        ListItems = new ObservableCollection<PageChoice>();
        // The keys "0" to "2" are parsed back into _companySub by ChooseCompanySubCommand.
        CompanySubs =
        [
            new PageChoice("0", string.Empty),
            new PageChoice("1", string.Empty),
            new PageChoice("2", string.Empty),
        ];

        OpenCommand = new RelayCommand(Open);
        CloseCommand = new RelayCommand(Close);
        ToggleLegendCommand = new RelayCommand(() => { IsLegendOpen = !IsLegendOpen; });
        // Behaves like OpenCommand, as an automatic opening.
        OpenLogbookShortcutCommand = new RelayCommand(Open);
        // A period the viewer picks clears _autoOpening. A running DecideOpeningAsync then
        // re-checks the flag after its awaits and leaves the chosen period alone. Any key other
        // than month or past means Week.
        ChoosePeriodCommand = new RelayCommand<PageChoice>(choice => { _autoOpening = false; SetPeriod(
            choice.Key switch { "month" => RankingPeriod.Month, "past" => RankingPeriod.Past, _ => RankingPeriod.Week }); });
        // The keys come from list.ToString() in RebuildTabs, so Enum.Parse gets the same name
        // back.
        ChooseListCommand = new RelayCommand<PageChoice>(choice => SetList(Enum.Parse<RankingList>(choice.Key)));
        ChooseCompanySubCommand = new RelayCommand<PageChoice>(choice =>
        {
            // Only the rows change here. The company boards are already part of the week board, so
            // no new read is needed.
            _companySub = int.Parse(choice.Key, CultureInfo.InvariantCulture);
            RequestRebuild();
        });
        // A forced reload. Rebuild offers it only while a notice is shown.
        RetryCommand = new RelayCommand(() => LoadAsync(force: true));
        _refresh.Tick += (_, _) => { if (IsOpen && !_isLoading) LoadAsync(force: true); };
        OpenRowCommand = new RelayCommand<RankRow>(OpenRow);
        OpenMyCardCommand = new RelayCommand(() =>
        {
            // Opens the viewer's own driver card when an id is known. Without one, it shows the
            // not-shared message.
            if (YouId is { Length: > 0 } me) _ = _community.OpenDriverAsync(me);
            else _community.ShowDriverNotice(_text.OwnMissing(OwnCardGap.NotShared));
        });

        // Board changes are handled even while closed. OnBoardChanged itself returns early when
        // the page is not open.
        _community.BoardChanged += () => OnBoardChanged();
        // A client attached while the page is open forces a reload, because the earlier reads may
        // have had no client.
        _community.ClientAttached += () => { if (IsOpen) LoadAsync(force: true); };
        _community.PropertyChanged += (_, change) =>
        {
            // Only these community properties change what the page shows, and only while it is
            // open. Other property changes cause no rebuild.
            if (IsOpen && change.PropertyName is nameof(CommunityViewModel.SeasonPodiumsShown)
                or nameof(CommunityViewModel.SeasonChoices) or nameof(CommunityViewModel.Ranking)
                or nameof(CommunityViewModel.BoardCategory) or nameof(CommunityViewModel.BoardVerified))
                RequestRebuild();
        };
        // Rebuild runs at once, not through the dispatcher, so the first binding already sees
        // complete state.
        Rebuild();
    }

    public ICommand RetryCommand { get; }

    public ICommand OpenCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand ToggleLegendCommand { get; }
    public ICommand OpenLogbookShortcutCommand { get; }
    public ICommand ChoosePeriodCommand { get; }
    public ICommand ChooseListCommand { get; }
    public ICommand ChooseCompanySubCommand { get; }
    public ICommand OpenRowCommand { get; }
    public ICommand OpenMyCardCommand { get; }

    public CommunityViewModel Community => _community;
    public JournalViewModel Journal => _journal;

    public IReadOnlyList<PageChoice> PeriodTabs { get; }
    public ObservableCollection<PageChoice> ListItems { get; }
    public IReadOnlyList<PageChoice> CompanySubs { get; }
    public ObservableCollection<FilterOption> CategoryOptions { get; } = new();
    public ObservableCollection<FilterOption> SideOptions { get; } = new();
    public string CategoryText { get; private set; } = string.Empty;
    public string SideText { get; private set; } = string.Empty;
    public ObservableCollection<RankRow> Cards { get; } = new();
    public ObservableCollection<RankRow> TableRows { get; } = new();
    public ObservableCollection<RankBlock> SeasonBlocks { get; } = new();
    public ObservableCollection<RankBlock> OwnPodium { get; } = new();
    public ObservableCollection<RankChip> OwnPlaces { get; } = new();
    public ObservableCollection<FilterChoice> SeasonChoices { get; } = new();
    public string RuleWhat { get; private set; } = string.Empty;
    public string RuleHow { get; private set; } = string.Empty;
    public string MyCategoryLine { get; private set; } = string.Empty;
    public string OwnMissing { get; private set; } = string.Empty;
    public string PodiumRules { get; private set; } = string.Empty;
    public RankingsText T => _text;
    public bool IsOpen { get => _isOpen; private set => Set(ref _isOpen, value); }
    public bool IsLegendOpen
    {
        get => _isLegendOpen;
        private set
        {
            // Opening or closing the legend hides or shows the list and side panel, so those flags
            // and the toggle label are raised together.
            if (Set(ref _isLegendOpen, value))
            {
                Raise(nameof(IsListShown));
                Raise(nameof(IsSideShown));
                Raise(nameof(LegendToggleText));
            }
        }
    }
    public bool ShowSidePanel
    {
        get => _showSidePanel;
        // IsSideShown also depends on the legend and the period, so it is raised along with this
        // value.
        private set { if (Set(ref _showSidePanel, value)) Raise(nameof(IsSideShown)); }
    }
    /// <summary>
    /// Example: at width 1600 on Week with the legend closed this is true. On Past, or with the
    /// legend open, it is false.
    /// </summary>
    public bool IsSideShown => _showSidePanel && !IsLegendOpen
        && _period != RankingPeriod.Past;

    public bool IsWeek => _period == RankingPeriod.Week;
    public bool IsMonth => _period == RankingPeriod.Month;
    public bool IsPast => _period == RankingPeriod.Past;
    public bool IsListPeriod => _period != RankingPeriod.Past;
    public bool IsListShown => !IsLegendOpen;
    public bool IsCompanies => IsWeek && _list == RankingList.Companies;
    public bool HasSeasonBlocks => SeasonBlocks.Count > 0;
    public bool HasPastChoices => SeasonChoices.Count > 0;
    public bool IsPastEmpty => IsPast && !HasSeasonBlocks;
    /// <summary>
    /// With no past season to choose from, it says there is none. Otherwise it says the chosen
    /// season has no podium yet.
    /// </summary>
    public string PastEmptyText => HasPastChoices ? _text.NoPodiumYet : _text.NoPastSeason;
    public string Kicker => _communityName();
    public string LegendToggleText => IsLegendOpen ? _text.LegendBack : _text.LegendMore;
    /// <summary>
    /// Past shows seasons, not a list, so its title and hint replace the list's.
    /// </summary>
    public string ListName => _period == RankingPeriod.Past ? _text.TabPast : _text.ListTitle(_list);
    public string ListSubtitle => _period == RankingPeriod.Past ? _text.PastHint : _text.ListSubtitle(_list, _period);
    public string ValueHeader => _text.ValueHeader(_list);
    public bool HasRows { get; private set; }
    public bool IsEmpty { get; private set; }
    public string EmptyTitle => _text.EmptyTitle(_period);
    public string EmptyText => _text.EmptyText(_period);
    public string? Notice { get; private set; }
    public bool CanRetry { get; private set; }
    public bool ShowsLoading { get; private set; }
    /// <summary>
    /// True when there are more than three rows, because Rebuild puts the first three in Cards.
    /// </summary>
    public bool HasMoreRows => TableRows.Count > 0;
    public bool HasCards => Cards.Count > 0;
    public FicheView? Own { get; private set; }
    public bool HasOwn => Own is not null;
    public string OwnKicker => _text.OwnPanelKicker(_period);
    public bool HasOwnPlaces => OwnPlaces.Count > 0;
    public bool HasOwnPodium => OwnPodium.Count > 0;
    /// <summary>
    /// On Month and Past it uses the season message, not the week one.
    /// </summary>
    public string OwnPodiumNote => _period == RankingPeriod.Week ? _text.OwnNoPodium : _text.NoPodiumYet;

    /// <summary>The glyph path of each list's icon.</summary>
    private static readonly IReadOnlyDictionary<RankingList, string> Icons =
        new Dictionary<RankingList, string>
        {
            [RankingList.Distance] = "M4,20 L10,4 M20,20 L14,4 M12,6 L12,8 M12,11 L12,13 M12,16 L12,18",
            [RankingList.Deliveries] = "M3.5,7 L12,3 L20.5,7 V17 L12,21 L3.5,17 Z M3.5,7 L12,11 L20.5,7 M12,11 V21",
            [RankingList.OnTime] = "M12,3 A9,9 0 1 1 11.99,3 Z M12,7 V12 L15.5,14.5",
            [RankingList.Habits] = "M12,3 L19,6 V11 C19,15.5 16,19 12,21 C8,19 5,15.5 5,11 V6 Z M8.8,12 L11,14.2 L15.5,9.5",
            [RankingList.PermitKept] = "M2.5,5 H21.5 V19 H2.5 Z M5.5,9 H10.5 V15 H5.5 Z M13.5,10 H18.5 M13.5,14 H17",
            [RankingList.Revenue] = "M12,3 V21 M16.5,7 C16.5,5 14.5,4.5 12,4.5 C9.5,4.5 7.5,5.5 7.5,7.8 C7.5,12.5 16.5,10 16.5,15.5 C16.5,18 14.5,19.5 12,19.5 C9.5,19.5 7.5,18.5 7.3,16.5",
            [RankingList.Clean] = "M12,3 L19,6 V11 C19,15.5 16,19 12,21 C8,19 5,15.5 5,11 V6 Z M8.8,12 L11,14.2 L15.5,9.5",
            [RankingList.Hauls] = "M3,17 C7,17 7,7 12,7 C17,7 17,17 21,17",
            [RankingList.Worst] = "M12,3 L22,20 H2 Z M12,9 V14 M12,17 V17.2",
            [RankingList.Companies] = "M7,9 A2.6,2.6 0 1 1 6.99,9 Z M17,9 A2.6,2.6 0 1 1 16.99,9 Z M12,6.5 A3,3 0 1 1 11.99,6.5 Z M2.5,19 C2.5,15.5 4.6,13.5 7,13.5 M21.5,19 C21.5,15.5 19.4,13.5 17,13.5 M6.5,20 C6.5,15.8 9,13.2 12,13.2 C15,13.2 17.5,15.8 17.5,20",
        };

    /// <summary>Month boards by filter key, with the time each was stored.</summary>
    private readonly Dictionary<string, (PeriodBoard Board, DateTimeOffset Stored)> _monthKept = new();

    /// <summary>
    /// The public Open counts as automatic, so the page may move itself to Month when the week is
    /// empty.
    /// </summary>
    public void Open() => Open(auto: true);

    private void Open(bool auto)
    {
        // An automatic opening starts again from Week when Month was only shown for an
        // empty week.
        _autoOpening = auto;
        // Only a Month that the opening decision chose is undone. A Month or Past the viewer chose
        // stays.
        if (auto && _period != RankingPeriod.Week && _weekWasEmpty)
            _period = RankingPeriod.Week; // read again, so nothing left on screen says Month
        // Cleared on every opening, so the week-empty note shows again only if the new decision
        // picks Month.
        _weekWasEmpty = false;
        IsOpen = true;
        _refresh.Start();
        // LoadAsync is not awaited. Its first step queues a rebuild, and the direct Rebuild after
        // it shows the opened state at once.
        LoadAsync();
        Rebuild();
    }

    /// <summary>
    /// The timer stops here, but loads already running still finish. The opening decision checks
    /// IsOpen again, so it does nothing once the page is closed.
    /// </summary>
    public void Close()
    {
        IsOpen = false;
        IsLegendOpen = false;
        _refresh.Stop();
    }

    /// <summary>Opens the page on a named period and list, the list being one the period
    /// offers, with the legend open or not.</summary>
    public void OpenOn(RankingPeriod period, RankingList? list, bool legend)
    {
        // The period is set directly, not through SetPeriod, so no month read starts here. Open's
        // LoadAsync reads the month when the period is Month, and Open's Rebuild aligns the
        // season.
        _period = period;
        var lists = RankingMarks.ListsOf(period);
        // Example: asking for a list the period does not offer gives the period's first list. A
        // period with no lists keeps the current one.
        _list = list is { } chosen && lists.Contains(chosen) ? chosen : lists.Count > 0 ? lists[0] : _list;
        // Not automatic, so the opening decision never moves a page opened this way.
        Open(auto: false);
        // Set after Open, because SetPeriod and SetList would close the legend.
        IsLegendOpen = legend;
    }

    /// <summary>Shown on Month when the page opened there because the week had no trip.</summary>
    public string? WeekEmptyNote => _weekWasEmpty && _period == RankingPeriod.Month
        ? _text.EmptyText(RankingPeriod.Week) : null;

    /// <summary>Puts an automatically opened page on Month when the week has no trip and
    /// the month has. A viewer on Past, or one who chose a filter, is not touched.</summary>
    private async Task DecideOpeningAsync()
    {
        // It runs only for an automatic opening that is still open, not on Past, and with no
        // filter the viewer chose.
        if (!_autoOpening || _deciding || !IsOpen || _period == RankingPeriod.Past || _community.IsFilterChosen) return;
        _deciding = true;
        try
        {
        // Nullable. Only an explicit true, meaning the viewer's own week is empty, allows the
        // month reads below.
        var ownEmpty = _community.IsOwnWeekEmpty;
        var allWeek = _community.Board;
        PeriodBoard? month = null, allMonth = null;
        var own = _community.OwnBoardFilter ?? BoardFilter.All;
        // Month boards are read only when both the viewer's week and the whole week board are
        // empty. Otherwise Choose decides from the week alone, with null months.
        if (ownEmpty == true && allWeek is not null && BoardOpening.IsEmpty(allWeek))
        {
            // Both reads start before either is awaited, so they run at the same time. When the
            // viewer's filter is already All, one task serves both.
            var byOwn = _community.GetMonthBoardAsync(own);
            var allRead = own.IsAll ? byOwn : _community.GetMonthBoardAsync(BoardFilter.All);
            var ownMonthRead = await byOwn;
            var allMonthRead = await allRead;
            month = ownMonthRead.IsOk ? ownMonthRead.Value : null;
            allMonth = allMonthRead.IsOk ? allMonthRead.Value : null;
            // Every board read here is cached under its filter key, so a later LoadMonthAsync
            // within FilterKeptFor reuses it instead of asking again.
            foreach (var (filter, board) in new[] { (own, month), (BoardFilter.All, allMonth) })
                if (board is not null) _monthKept[filter.Key] = (board, DateTimeOffset.UtcNow);
        }
        // Checked again after the awaits: the viewer may have picked a period or a filter, or
        // closed the page, in the meantime.
        if (!_autoOpening || !IsOpen || _community.IsFilterChosen) return;
        var choice = BoardOpening.Choose(ownEmpty, allWeek, month, allMonth);
        if (choice.Month)
        {
            // Switching to everyone changes ShownFilter, so the shown filter is read after this
            // call.
            if (choice.Everyone) _community.ShowEveryone();
            var shown = _community.ShownFilter;
            var kept = shown.Key;
            // Under the All filter the everyone board comes first and the own board is the
            // fallback. Otherwise only the own board fits the shown filter.
            var board = shown.IsAll ? allMonth ?? month : month;
            _monthKey = kept;
            _monthBoard = board;
            _monthFailed = false; // an empty board is an answer, and no data, never this message
        }
        // Recorded before the period change, so the Rebuild inside SetPeriod already shows the
        // week-empty note.
        _weekWasEmpty = choice.Month;
        var period = choice.Month ? RankingPeriod.Month : RankingPeriod.Week;
        // When the period stays the same, only the note can have changed, so only it is raised.
        if (period != _period) SetPeriod(period);
        else Raise(nameof(WeekEmptyNote));
        }
        finally { _deciding = false; }
    }

    /// <summary>
    /// Example: at width 1300 the page is compact with no side panel, at 1450 it is not compact and
    /// still has no panel, and at 1500 it has the panel. A rebuild is queued only when compactness
    /// flips while the page is open.
    /// </summary>
    public void SetWidth(double width)
    {
        var compact = width < 1400;
        var changed = compact != _compact;
        _compact = compact;
        ShowSidePanel = width >= SidePanelMinWidth;
        if (changed && IsOpen) RequestRebuild();
    }

    /// <summary>
    /// Recomputes the facts every time. It returns the cached text when the language and facts
    /// match, and otherwise builds a new text and stores the facts.
    /// </summary>
    private RankingsText BuildText()
    {
        var facts = Messages.RankingsFactsOf(JournalRules.BuiltIn, _highlights, _community.SeasonList);
        var english = Messages.IsEnglish(_getSettings().Language);
        if (_text is { } cached && cached.IsEnglish == english && facts == _textFacts) return cached;
        _textFacts = facts;
        return Messages.RankingsPageText(english, facts);
    }

    /// <summary>Rebuilds once, at Loaded priority, however many changes asked for it.</summary>
    private void RequestRebuild()
    {
        // Any request made while a rebuild is queued is covered by that queued rebuild.
        if (_rebuildPending) return;
        _rebuildPending = true;
        // The flag is cleared before Rebuild runs, so a request made during the rebuild queues one
        // more pass instead of being lost.
        _dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => { _rebuildPending = false; Rebuild(); });
    }

    /// <summary>
    /// Does nothing when the period does not change. Otherwise it fixes the list for the new
    /// period, closes the legend, aligns the season and starts a month read when needed, then
    /// rebuilds. It raises the period flags, which Rebuild's own list does not include.
    /// </summary>
    private void SetPeriod(RankingPeriod period)
    {
        if (_period == period) return;
        _period = period;
        var lists = RankingMarks.ListsOf(period);
        // Example: moving to a period whose lists do not include the current one picks that
        // period's first list.
        if (lists.Count > 0 && !lists.Contains(_list)) _list = lists[0];
        IsLegendOpen = false;
        AlignSeason();
        // Started before Rebuild, so the rebuild already sees the month read as in flight and
        // shows loading.
        if (period == RankingPeriod.Month) LoadMonthAsync();
        Rebuild();
        foreach (var property in new[] { nameof(IsWeek), nameof(IsMonth), nameof(IsPast),
            nameof(IsListPeriod), nameof(IsSideShown), nameof(IsCompanies), nameof(OwnKicker), nameof(ShowsLoading) })
            Raise(property);
    }

    /// <summary>Opening on Month is an open of the current month; opening on Past, of
    /// the season that has just ended.</summary>
    private void AlignSeason()
    {
        var choices = _community.SeasonChoices;
        // Week has no season, and with no seasons there is nothing to align.
        if (choices.Count == 0 || _period == RankingPeriod.Week) return;
        var current = _community.SelectedSeasonLabel;
        // With choices [S3, S2, S1]: on Past with S3 current, or none, it picks S2, and an older
        // season already chosen stays. On Month with S2 current it picks S3, and with S3 it
        // changes nothing.
        var wanted = _period == RankingPeriod.Past
            ? current is null || current == choices[0].Value ? choices.Count > 1 ? choices[1] : null : null
            : current == choices[0].Value ? null : choices[0];
        if (wanted is not null && current != wanted.Value) _community.ChooseSeasonCommand.Execute(wanted);
    }

    private void SetList(RankingList list)
    {
        // The list is not checked against the period here. Rebuild replaces it with the period's
        // first list when the period lacks it.
        _list = list;
        IsLegendOpen = false;
        Rebuild();
        Raise(nameof(IsCompanies));
    }

    private void OnBoardChanged()
    {
        if (!IsOpen) return;
        // The month board depends on the shown filter, so a board change on Month asks again. A
        // cached board is reused when it is recent.
        if (_period == RankingPeriod.Month) LoadMonthAsync();
        // A read still loading decides at its own end instead.
        if (!_isLoading) _ = DecideOpeningAsync();
        RequestRebuild();
    }

    private void OpenRow(RankRow row)
    {
        // Driver rows carry a public id and open that driver. Company rows carry a CompanyId only
        // when cards are open, and otherwise do nothing.
        if (row.PublicId.Length > 0) _ = _community.OpenDriverAsync(row.PublicId);
        else if (row.CompanyId is { } id)
        {
            // The company card opens in the journal, so the rankings page closes first.
            Close();
            _journal.IsOpen = true;
            _ = _community.OpenCompanyCardAsync(id);
        }
    }

    /// <summary>
    /// Each call takes a new generation number, marks loading, and starts the board, cards and
    /// seasons, highlights, own card and, on Month, month reads together. Only the latest call
    /// stores the highlights, decides the opening and clears the loading state.
    /// </summary>
    private async Task LoadAsync(bool force = false)
    {
        var ask = ++_loadAsk;
        _isLoading = true;
        RequestRebuild(); // loading shows now, not after every path has answered
        try
        {
            // Without force, the board is read again only when it is older than FreshOnReopen.
            var board = _community.RefreshBoardAsync(force || !_community.IsBoardFresh(FreshOnReopen));
            var cards = _community.RefreshCardsAndSeasonsAsync();
            var highlights = _community.GetWeekHighlightsAsync();
            var own = LoadOwnAsync(ask);
            var month = _period == RankingPeriod.Month ? LoadMonthAsync(force) : Task.CompletedTask;
            await Task.WhenAll(board, cards, highlights, own, month);
            // An older call gives up here. Its finally block also skips cleanup, leaving that to
            // the latest call.
            if (ask != _loadAsk) return;    // a board refresh or a reopen asked again
            var h = await highlights;
            // A failed highlights read clears the old highlights rather than keeping them.
            _highlights = h.IsOk ? h.Value : null;
            await DecideOpeningAsync();     // before the loading clears: one render, right tab
        }
        finally
        {
            // Only the latest call clears loading and sets the week failure, so an older call
            // ending late cannot hide the loading state of a newer one.
            if (ask == _loadAsk)
            {
                _isLoading = false;
                _weekFailed = _community.Board is null && _community.LastBoardFailed;
                RequestRebuild();
            }
        }
    }

    /// <summary>
    /// Reads the viewer's driver card and, on failure, works out why none can be shown.
    /// </summary>
    private async Task LoadOwnAsync(int ask)
    {
        var mine = YouId;
        // Without an id there is no read: the card is cleared and the reason is set to not shared.
        if (mine is null or { Length: 0 })
        { _ownCard = null; _ownId = null; _ownGap = OwnCardGap.NotShared; return; }
        var response = await _community.GetCardAsync(mine);
        // Dropped when a newer load started while the card was being read.
        if (ask != _loadAsk) return;
        if (response is { IsOk: true, Value: { } card })
        { _ownCard = card; _ownId = mine; return; }
        _ownCard = null;
        _ownId = null;
        var sharing = _community.Me?.Sharing;
        // Example: driver_not_found with sharing true gives NotAccepted, and without sharing true
        // gives NotShared. Any other error gives NotShared when sharing is false and Unavailable
        // otherwise.
        _ownGap = response.ErrorCode == "driver_not_found"
            ? (sharing == true ? OwnCardGap.NotAccepted : OwnCardGap.NotShared)
            : (sharing == false ? OwnCardGap.NotShared : OwnCardGap.Unavailable);
    }

    /// <summary>The viewer the page ranks and marks: a stand-in on the sample when the
    /// sample has no ranking of its own.</summary>
    private string? YouId => _journal.IsSample && !_community.HasSampleRanking ? "exemple-toi"
        : _community.MyPublicId;

    /// <summary>The month boards are per filter: each is asked once and kept for
    /// CommunityViewModel.FilterKeptFor; <paramref name="fresh"/> asks again regardless.</summary>
    private async Task LoadMonthAsync(bool fresh = false)
    {
        // Keyed by the filter shown now, so each filter has its own month board.
        var filter = _community.ShownFilter;
        var key = filter.Key;
        // A read already in flight for this key is not started twice.
        if (_monthAsking == key) return;
        // Example: a board stored a moment ago for this key is shown at once. Once it is older
        // than FilterKeptFor, or when fresh is set, it is read again.
        if (!fresh && _monthKept.TryGetValue(key, out var kept)
            && DateTimeOffset.UtcNow - kept.Stored < CommunityViewModel.FilterKeptFor)
        {
            (_monthKey, _monthBoard) = (key, kept.Board);
            _monthFailed = false;
            RequestRebuild();
            return;
        }
        _monthAsking = key;
        try
        {
            var response = await _community.GetMonthBoardAsync(filter);
            // A good answer is cached even when the filter has changed meanwhile, so switching
            // back can reuse it.
            if (response.IsOk) _monthKept[key] = (response.Value, DateTimeOffset.UtcNow);
            if (key != _community.ShownFilter.Key) return; // answered for a filter not shown now
            (_monthKey, _monthBoard) = (key, response.IsOk ? response.Value : null);
            // A failed read clears the board as well, so the page shows the notice and not old
            // rows.
            _monthFailed = !response.IsOk;
            RequestRebuild();
        }
        finally { if (_monthAsking == key) _monthAsking = null; }
    }

    /// <summary>
    /// Recomputes everything bound: text, list, season, tabs, filters, rows, the empty, notice and
    /// loading states, rules, seasons and the own panel, then raises the derived properties. It
    /// must run on the dispatcher thread, because it changes observable collections.
    /// </summary>
    private void Rebuild()
    {
        var before = _text;
        _text = BuildText();
        // The legend label is a computed property, so it is raised along with the text it reads
        // from.
        if (!ReferenceEquals(before, _text)) { Raise(nameof(T)); Raise(nameof(LegendToggleText)); }
        var lists = RankingMarks.ListsOf(_period);
        if (lists.Count > 0 && !lists.Contains(_list)) _list = lists[0];
        AlignSeason();
        RebuildTabs(lists);
        RebuildFilters();
        var you = YouId;

        // Past has no rows; its podiums come from RebuildSeasons.
        var rows = _period switch
        {
            RankingPeriod.Week => WeekRows(you),
            RankingPeriod.Month => MonthRows(you),
            _ => [],
        };
        // Example: with 10 rows, ranks 1 to 3 become cards and ranks 4 to 10 fill the table.
        Replace(Cards, rows.Take(3));
        Replace(TableRows, rows.Skip(3));
        HasRows = rows.Count > 0;
        // Empty only when a board was really read and has no rows. With no board yet, the page
        // shows loading or the notice instead.
        IsEmpty = _period != RankingPeriod.Past && rows.Count == 0
            && (_period == RankingPeriod.Week ? _community.Board is not null : _monthBoard is not null);
        // On Month a month read in flight also counts as loading, apart from LoadAsync.
        var loading = _isLoading || (_period == RankingPeriod.Month && _monthAsking is not null);
        // Month bound to one payload, like Week: its failure is that payload's alone.
        Notice = (_period == RankingPeriod.Month && _monthFailed && !loading)
                 || (_period == RankingPeriod.Week && _weekFailed && !_isLoading)
            ? _text.Unavailable : null;
        CanRetry = Notice is not null;
        // The loading state shows only when there is nothing else to show: no rows, and not a
        // confirmed empty board.
        ShowsLoading = loading && _period != RankingPeriod.Past && rows.Count == 0 && !IsEmpty;

        RebuildRules();

        RebuildSeasons(you);
        RebuildOwn();

        PodiumRules = _text.PodiumRules();
        foreach (var property in new[] { nameof(Kicker), nameof(ListName), nameof(ListSubtitle),
            nameof(ValueHeader), nameof(HasRows), nameof(IsEmpty), nameof(EmptyTitle), nameof(EmptyText),
            nameof(WeekEmptyNote), nameof(Notice), nameof(CanRetry), nameof(ShowsLoading),
            nameof(HasMoreRows), nameof(HasCards), nameof(PodiumRules), nameof(OwnKicker),
            nameof(IsCompanies), nameof(IsSideShown) })
            Raise(property);
    }

    private void RebuildTabs(IReadOnlyList<RankingList> lists)
    {
        // The open season's name goes in the Month tab unless the page is compact.
        var label = _community.SeasonList?.Current.Label ?? _community.SeasonChoices.FirstOrDefault()?.Value;
        PeriodTabs[0].Retitle(_text.TabWeek);
        PeriodTabs[1].Retitle(_text.TabMonth(_compact ? null : label));
        PeriodTabs[2].Retitle(_text.TabPast);
        // The tab index is compared with the period's integer value, which ties the tab order to
        // the enum order.
        for (var i = 0; i < PeriodTabs.Count; i++) PeriodTabs[i].IsSelected = i == (int)_period;
        for (var i = 0; i < CompanySubs.Count; i++)
        {
            CompanySubs[i].Retitle(_text.CompanySub(i));
            CompanySubs[i].IsSelected = i == _companySub;
        }
        // The items are recreated only when the set or order of lists changed. Otherwise they are
        // retitled in place, keeping the objects the view is bound to.
        if (ListItems.Count != lists.Count
            || ListItems.Where((item, i) => item.Key != lists[i].ToString()).Any())
        {
            ListItems.Clear();
            foreach (var list in lists)
                ListItems.Add(new PageChoice(list.ToString(), _text.ListTitle(list), _text.ListHint(list, _period), Icons[list]));
        }
        for (var i = 0; i < ListItems.Count; i++)
        {
            ListItems[i].Retitle(_text.ListTitle(lists[i]), _text.ListHint(lists[i], _period));
            ListItems[i].IsSelected = lists[i] == _list;
        }
    }

    /// <summary>The filters are rebuilt with their selection in place. The two lists are
    /// replaced only when their shape or label changed, because recreating an unchanged
    /// menu discards its focus and can close its popup for the viewer.</summary>
    private void RebuildFilters()
    {
        var command = _community.ChooseFilterCommand;
        // A choice with a null value stands for all categories.
        var category = _community.CategoryChoices.Select(choice => new FilterOption(choice.Value is null ? _text.AllCategories : _text.CategoryShort(choice.Value), choice, choice.IsSelected, command)).ToList();
        // A yes choice means verified only, no means unverified only, and anything else means both
        // sides.
        var verified = _community.VerifiedChoices.Select(choice => new FilterOption(choice.Value switch
        {
            "yes" => _text.VerifiedOnly,
            "no" => _text.UnverifiedOnly,
            _ => _text.BothSides,
        }, choice, choice.IsSelected, command)).ToList();
        // Two options match when their label, selection and source choice object are all the same.
        bool Same(FilterOption a, FilterOption b) => a.Label == b.Label && a.IsSelected == b.IsSelected && ReferenceEquals(a.Source, b.Source);
        Replace(CategoryOptions, category, Same);
        Replace(SideOptions, verified, Same);
        // With nothing selected, the button text falls back to all categories or both sides.
        CategoryText = category.FirstOrDefault(option => option.IsSelected)?.Label ?? _text.AllCategories;
        SideText = verified.FirstOrDefault(option => option.IsSelected)?.Label ?? _text.BothSides;
        Raise(nameof(CategoryText));
        Raise(nameof(SideText));
    }

    private void RebuildRules()
    {
        var ranking = _community.Ranking;
        // Example: an enabled ranking with a category and verification "verified" gives that
        // category's short name, a middle dot and the verified side. A disabled ranking or one
        // without a category gives an empty line.
        var category = ranking is { Enabled: true, Category: { } c }
            ? _text.MyCategory(_text.CategoryShort(c) + " · " + _text.Side(ranking.Verification == "verified"))
            : string.Empty;
        MyCategoryLine = category;
        (RuleWhat, RuleHow) = _period switch
        {
            RankingPeriod.Week => (_text.WeekLine(_community.Board?.Week), _text.WeekRule()),
            RankingPeriod.Month => (_community.SeasonPodiumsShown is { } current
                ? Messages.SeasonStatus(current.Season, DateTimeOffset.UtcNow, _text.IsEnglish) : _text.TabMonth(null),
                _community.SeasonPodiumsShown is { } podiumMonth ? Messages.SeasonRule(podiumMonth, _text.IsEnglish) : string.Empty),
            _ => (_community.SeasonPodiumsShown is { } season
                ? Messages.SeasonName(season.Season.Label, _text.IsEnglish) : _text.TabPast,
                _community.SeasonPodiumsShown is { } body ? Messages.SeasonRule(body, _text.IsEnglish) : string.Empty),
        };
        Raise(nameof(RuleWhat));
        Raise(nameof(RuleHow));
        Raise(nameof(MyCategoryLine));
    }

    private IReadOnlyList<RankRow> WeekRows(string? you)
    {
        // The sample without its own ranking uses the full board, not the filtered one.
        var board = _journal.IsSample && !_community.HasSampleRanking ? _community.Board : _community.ShownBoard;
        if (board is null) return [];
        // The rank is the position in the entry list plus one, so the board's order is the
        // ranking.
        IReadOnlyList<RankRow> Drivers(IReadOnlyList<EvsaNex.Core.Community.BoardEntry> entries,
            Func<EvsaNex.Core.Community.BoardEntry, string> value, Func<EvsaNex.Core.Community.BoardEntry, string> extra) =>
            entries.Select((entry, index) => new RankRow(index + 1, entry.PublicId, entry.Name, entry.CompanyTag,
                Detail(entry.Category, entry.Verified, extra(entry)), value(entry),
                entry.PublicId == you, RankingMarks.Book(entry.Logbook), RankingMarks.Permit(entry.Permit), null)).ToList();
        // Distance and any list not named here use the distance board.
        return _list switch
        {
            RankingList.Revenue => Drivers(board.TopEarners, entry => _text.Money(entry.Revenue), entry => _text.Deliveries(entry.Deliveries)),
            RankingList.Clean => Drivers(board.BestHabits, entry => _text.Number(entry.OffencesPer1000Km, "0.0"), entry => _text.Km(entry.DistanceKm) + " · " + Offences(entry.Offences)),
            RankingList.Hauls => Drivers(board.LongestHauls, entry => _text.Km(entry.LongestKm), entry => entry.LongestRoute ?? string.Empty),
            RankingList.Worst => Drivers(board.WorstHabits, entry => _text.Number(entry.OffencesPer1000Km, "0.0"), entry => PointsLost(entry.PointsLost) + " · " + _text.Km(entry.DistanceKm)),
            RankingList.Companies => CompanyRows(board),
            _ => Drivers(board.TopDistance, entry => _text.Km(entry.DistanceKm), entry => _text.Deliveries(entry.Deliveries)),
        };
    }

    /// <summary>
    /// Builds the company rows for the selected company list from the week board. A company row is
    /// marked when it is the viewer's company.
    /// </summary>
    private IReadOnlyList<RankRow> CompanyRows(CommunityLeaderboard board)
    {
        var mine = _community.Me?.Company?.Id;
        // Cards closed: the row keeps its name but has nowhere to go.
        var open = _community.AreCardsOpen;
        IReadOnlyList<RankRow> Companies(IReadOnlyList<CompanyBoardEntry> entries,
            Func<CompanyBoardEntry, string> value, Func<CompanyBoardEntry, string> extra) =>
            entries.Select((entry, index) => new RankRow(index + 1, string.Empty, entry.Name, entry.Tag,
                extra(entry), value(entry), entry.CompanyId == mine, BookState.None, PermitState.None,
                open ? entry.CompanyId : null)).ToList();
        return _companySub switch
        {
            1 => Companies(board.CompanyTopEarners, entry => _text.Money(entry.Revenue), entry => _text.Deliveries(entry.Deliveries) + " · " + Members(entry.Members)),
            2 => Companies(board.CompanyBestHabits, entry => _text.Number(entry.OffencesPer1000Km, "0.0"), entry => _text.Km(entry.DistanceKm) + " · " + Members(entry.Members)),
            _ => Companies(board.CompanyTopDistance, entry => _text.Km(entry.DistanceKm), entry => _text.Deliveries(entry.Deliveries) + " · " + Members(entry.Members)),
        };
    }

    private IReadOnlyList<RankRow> MonthRows(string? you)
    {
        // No data is said as no data, never as the viewer holding rank one of an empty month.
        var board = _monthBoard;
        // A list with no month board id gives no rows.
        var id = RankingMarks.BoardIdOf(_list);
        // Also empty when the board was read for a filter other than the one shown now, so a
        // filter switch never shows the wrong rows.
        if (board is null || id is null || _monthKey != _community.ShownFilter.Key) return [];
        // When the board has no category with this id, the rows are empty.
        var entries = board.Categories.FirstOrDefault(category => category.Id == id)?.Entries
            ?? Array.Empty<EvsaNex.Core.Community.Boards.BoardEntry>();
        // The points ceiling goes with the figure on a points row.
        var maxPoints = JournalRules.BuiltIn.Saaq.Threshold;
        // The rank comes from the entry itself. Values show as kilometres for distance, two
        // decimals for habits, points out of the threshold for the permit list, and a whole number
        // for any other list.
        return [.. entries.Select(entry => new RankRow(entry.Rank, entry.PublicId, entry.Name, null,
            Detail(entry.Category, entry.Verified, string.Empty),
            _list switch
            {
                RankingList.Distance => _text.Km((double)entry.Value),
                RankingList.Habits => _text.Number((double)entry.Value, "0.00"),
                RankingList.PermitKept => $"{(int)entry.Value} / {maxPoints}",
                _ => ((int)entry.Value).ToString(CultureInfo.InvariantCulture),
            },
            entry.PublicId == you, RankingMarks.Book(entry.Logbook), RankingMarks.Permit(entry.Permit), null))];
    }

    /// <summary>The detail part of a row: the category and side when either is known, then
    /// the extra part.</summary>
    private string Detail(string? category, bool? verified, string extra)
    {
        // Example: category null and verified true give the short category text for null and the
        // side. Both null with an empty extra give an empty string.
        var parts = new List<string>();
        if (category is not null || verified is not null) parts.Add(_text.CategoryShort(category));
        if (verified is { } side) parts.Add(_text.Side(side));
        if (extra.Length > 0) parts.Add(extra);
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// English is singular only for 1, so 0 shows as "0 offences". French is singular for 0 and 1,
    /// so it shows "0 infraction".
    /// </summary>
    private string Offences(int count) => _text.IsEnglish
        ? $"{count} offence{(count == 1 ? string.Empty : "s")}"
        : $"{count} infraction{(count > 1 ? "s" : string.Empty)}";

    /// <summary>
    /// Follows the same rule as Offences. French also agrees the past participle, so 2 becomes "2
    /// points perdus".
    /// </summary>
    private string PointsLost(int count) => _text.IsEnglish
        ? $"{count} point{(count == 1 ? string.Empty : "s")} lost"
        : $"{count} point{(count > 1 ? "s" : string.Empty)} perdu{(count > 1 ? "s" : string.Empty)}";

    /// <summary>
    /// Uses the same plural rule for member counts: English plural except for 1, French plural
    /// above 1.
    /// </summary>
    private string Members(int count) => _text.IsEnglish
        ? $"{count} driver{(count == 1 ? string.Empty : "s")}"
        : $"{count} camionneur{(count > 1 ? "s" : string.Empty)}";

    private void RebuildSeasons(string? you)
    {
        // The first season choice is left out, the one that AlignSeason picks for Month, so Past
        // offers only the seasons after it.
        Replace(SeasonChoices, _community.SeasonChoices.Skip(1));
        SeasonBlocks.Clear();
        // Podiums are built only on Past, and only from boards that the shown filter matches.
        if (_period == RankingPeriod.Past && _community.SeasonPodiumsShown is { } season)
            foreach (var board in season.Boards.Where(Matches))
                SeasonBlocks.Add(new RankBlock(
                    _text.CategoryShort(board.Category) + " · " + _text.Side(board.Verified),
                    board.Podium.Select(entry => PodiumRow(entry, you)).ToList()));
        Raise(nameof(SeasonChoices));
        Raise(nameof(SeasonBlocks));
        Raise(nameof(HasSeasonBlocks));
        Raise(nameof(HasPastChoices));
    }

    /// <summary>
    /// A null category or null verified setting in the shown filter matches every board on that
    /// side.
    /// </summary>
    private bool Matches(SeasonPodium board) =>
        (_community.ShownFilter.Category is null || _community.ShownFilter.Category == board.Category)
        && (_community.ShownFilter.Verified is null || _community.ShownFilter.AllowsVerified(board.Verified));

    /// <summary>
    /// The distance is the row's value. The detail gives the offence count and the rate per 1,000
    /// km, with a no-break space inside the number.
    /// </summary>
    private RankRow PodiumRow(HighlightEntry entry, string? you) =>
        new(entry.Rank, entry.PublicId, entry.Name, entry.CompanyTag,
            Offences(entry.Offences) + " · " + _text.Number(entry.OffencesPer1000Km, "0.0") + " / 1\u00A0000 km",
            _text.Km(entry.DistanceKm), entry.PublicId == you, RankingMarks.Book(entry.Logbook), RankingMarks.Permit(entry.Permit), null);

    private void RebuildOwn()
    {
        // The card shows only when it was read for the current viewer, so a card kept from another
        // id shows nothing.
        Own = _ownCard is { } card && _ownId is { } ownId && ownId == YouId
            ? FicheView.Of(card, _text, false, RankingMarks.LineOf(ownId, _community.ShownBoard, _community.Board))
            : null;
        OwnMissing = _text.OwnMissing(_ownGap);
        OwnPlaces.Clear();
        if (Own is not null)
            foreach (var chip in _period == RankingPeriod.Week ? Own.WeekPlaces : Own.MonthPlaces) OwnPlaces.Add(chip);
        OwnPodium.Clear();
        // A podium shows only for a ranking that is enabled and has a category. It is the board
        // with the viewer's own category and side.
        if (_community.Ranking is { Enabled: true, Category: { } word } rule)
        {
            var verified = rule.Verification == "verified";
            var you = YouId;
            // On Week the podium comes from the highlights, on Month from the season podiums
            // shown, and Past gets none. An empty podium adds nothing.
            if (_period == RankingPeriod.Week
                && _highlights?.Categories.FirstOrDefault(category => category.Category == word && category.Verified == verified) is { Best.Count: > 0 } week)
                OwnPodium.Add(new RankBlock(_text.CategoryShort(word) + " · " + _text.Side(verified),
                    week.Best.Select(entry => PodiumRow(entry, you)).ToList()));
            else if (_period == RankingPeriod.Month
                && _community.SeasonPodiumsShown?.Boards.FirstOrDefault(board => board.Category == word && board.Verified == verified) is { Podium.Count: > 0 } month)
                OwnPodium.Add(new RankBlock(_text.CategoryShort(word) + " · " + _text.Side(verified),
                    month.Podium.Select(entry => PodiumRow(entry, you)).ToList()));
        }
        foreach (var property in new[] { nameof(Own), nameof(HasOwn), nameof(OwnMissing), nameof(HasOwnPlaces),
            nameof(HasOwnPodium), nameof(OwnPodiumNote), nameof(IsPastEmpty), nameof(PastEmptyText) })
            Raise(property);
    }

    /// <summary>
    /// Replaces the target's items with the new ones, unless they are already equal one by
    /// one, so an unchanged list raises no change.
    /// </summary>
    private static void Replace<TItem>(ObservableCollection<TItem> target, IEnumerable<TItem> items,
        Func<TItem, TItem, bool>? same = null)
    {
        var source = items.ToList();
        var equal = same ?? EqualityComparer<TItem>.Default.Equals;
        // Example: the same three items in the same order raise no change at all. Any difference
        // in count or at one position clears the target and adds every item again.
        if (source.Count == target.Count && source.Select((item, index) => equal(item, target[index])).All(match => match)) return;
        target.Clear();
        foreach (var item in source) target.Add(item);
    }
}
