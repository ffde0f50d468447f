using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Boards;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed partial class CommunityViewModel : ObservableObject
{
    /// <summary>
    /// Reads one filter's board, answering from the kept copy while it is younger than
    /// FilterKeptFor unless fresh is asked. Only successful reads are kept, so a failed read never
    /// hides a later good one.
    /// </summary>
    private async Task<CommunityResponse<CommunityLeaderboard>> ReadFilterAsync(CommunityApiClient client, BoardFilter filter, bool fresh = false)
    {
        // Taken before the await so the kept copy's age counts from when the read was asked, not
        // when it came back.
        DateTimeOffset now = DateTimeOffset.UtcNow;
        if (!fresh
            && _filterKept.TryGetValue(filter.Key, out (CommunityLeaderboard Board, DateTimeOffset At) kept)
            && now - kept.At < FilterKeptFor)
        {
            return new CommunityResponse<CommunityLeaderboard>(CommunityOutcome.Ok, kept.Board);
        }
        CommunityResponse<CommunityLeaderboard> read = await client.GetLeaderboardAsync(filter);
        if (read.IsOk)
        {
            // Replaces any older copy under the same key, so one filter holds at most one kept
            // board.
            _filterKept[filter.Key] = (read.Value!, now);
        }
        return read;
    }

    /// <summary>
    /// Refreshes the filtered board: from the sample ranking while one is shown, otherwise
    /// through the client, reusing a kept read of the same filter while it is still fresh.
    /// </summary>
    private async Task RefreshChosenFilterAsync()
    {
        // A shown sample ranking answers every filter locally and never touches the client, even
        // when one is attached.
        if (_sampleRanking is { } sample)
        {
            await RefreshFilteredBoardAsync(filter => Task.FromResult(
                new CommunityResponse<CommunityLeaderboard>(CommunityOutcome.Ok, sample.Board(filter))));
            return;
        }
        // With neither a sample nor a client there is nothing to read, and the filtered board is
        // left as it stands.
        if (_client is { } client)
        {
            await RefreshFilteredBoardAsync(filter => ReadFilterAsync(client, filter));
        }
    }

    /// <summary>True once the viewer picked a sort themselves, rather than the one the standing opened under.</summary>
    public bool IsFilterChosen => _filterChosen;

    /// <summary>The filter of the viewer's own standing; null for a viewer with no standing.</summary>
    public BoardFilter? OwnBoardFilter => HasRanking && _ranking is { } own
        ? BoardOpening.OwnFilter(own)
        : null;

    /// <summary>
    /// Whether the viewer's own filter came back without a single entry (always true once the
    /// board was widened from it), or null while that filter's read has not settled.
    /// </summary>
    public bool? IsOwnWeekEmpty
    {
        get
        {
            // A viewer with no standing has no own filter, so emptiness is judged on the whole
            // board, still null until that board exists.
            if (OwnBoardFilter is not { } own)
            {
                return _board is null ? null : BoardOpening.IsEmpty(_board);
            }
            // Once widened from the own filter, that filter is known to have been empty. Otherwise
            // only a settled read of the own filter, while it is the shown one, can answer; any
            // other shown filter gives null.
            return _widenedFrom == own ? true : ShownFilter == own && _filteredBoard is { } filtered
                ? BoardOpening.IsEmpty(filtered)
                : null;
        }
    }

    /// <summary>
    /// Widens the board to everyone while the viewer's own standing stays beside it, and
    /// remembers the filter it was widened from. Does nothing once the viewer picked a sort.
    /// </summary>
    public void ShowEveryone()
    {
        // Leaves the board alone after the viewer picked a sort, when there is no standing, or
        // when it is already widened from this same filter and showing everyone, so repeated calls
        // raise nothing.
        if (_filterChosen || OwnBoardFilter is not { } own
            || (_everyoneKept && _widenedFrom == own && ShownFilter.IsAll))
        {
            return;
        }
        _everyoneKept = true;
        _widenedFrom = own;
        // The strips move to the all-filter before the filtered board is dropped, so bound lines
        // re-read below see the all-filter with no stale filtered board.
        Select(BoardFilter.All);
        _filteredBoard = null;
        RaiseBoardFilters();
        FillCompanyBoards();
        BoardChanged?.Invoke();
    }

    /// <summary>
    /// The filter to read: the standing's own filter until the viewer picks one, otherwise
    /// the shown filter. Null when there is nothing to read or the shown filter is the all-filter.
    /// </summary>
    private BoardFilter? FilterToRead()
    {
        // Without a standing and without a viewer's pick there is no filter worth reading.
        if (!HasRanking && !_filterChosen)
        {
            return null;
        }
        // Until the viewer picks a sort, their standing's own sort is the one read.
        if (!_filterChosen && HasRanking && _ranking is { } own)
        {
            return BoardOpening.OwnFilter(own);
        }
        // The all-filter is served by the whole board, so it needs no separate filtered read.
        return ShownFilter.IsAll ? null : ShownFilter;
    }

    /// <summary>
    /// Opens the board under the standing's own filter when the viewer has not picked one,
    /// unless it is already shown or was widened from.
    /// </summary>
    private void DefaultFilters()
    {
        // Only an enabled standing suggests a filter, and never over the viewer's own pick.
        if (_filterChosen || _ranking is not { Enabled: true } ranking)
        {
            return;
        }
        BoardFilter own = BoardOpening.OwnFilter(ranking);
        // Skipping when the board was widened from this filter keeps ShowEveryone from being
        // undone on the next default pass. Skipping when it is already shown avoids a needless
        // fresh read.
        if (_widenedFrom == own || ShownFilter == own)
        {
            return;
        }
        // Opening on the own filter again ends any earlier widening, so IsOwnWeekEmpty goes back
        // to judging the filtered read.
        _widenedFrom = null;
        Select(own);
        // Not awaited: the strips are already set, and the fresh read bypasses any kept copy of
        // this filter.
        RefreshBoardAsync(force: true);
    }

    /// <summary>Sits both strips on one criterion, by value rather than by instance.</summary>
    private void Select(BoardFilter filter)
    {
        // Matching by value lets a filter built elsewhere land on the strip's own card instance.
        // An unknown category falls back to the first card, and an unknown verified value falls
        // back to the last card.
        _boardCategory = CategoryChoices.FirstOrDefault(choice => choice.Value == filter.Category) ?? CategoryChoices[0];
        _boardVerified = VerifiedChoices.FirstOrDefault(choice => choice.Value == filter.Verified) ?? VerifiedChoices[^1];
        // Both strips are marked before raising, so bindings that react to the raise already see
        // the new selection.
        Mark(CategoryChoices, _boardCategory);
        Mark(VerifiedChoices, _boardVerified);
        Raise(nameof(BoardCategory));
        Raise(nameof(BoardVerified));
    }

    /// <summary>Re-reads every bound line of the ranking view, whatever filter it shows.</summary>
    private void RaiseBoardFilters()
    {
        Raise(nameof(RankingWidenedText));
        Raise(nameof(IsFilteredBoardEmpty));
        Raise(nameof(RankingBoardEmptyText));
        RaiseSeason();
    }

    /// <summary>Picks one criterion from either strip, named by the card it carries.</summary>
    public ICommand ChooseFilterCommand => _chooseFilter ??= new RelayCommand<FilterChoice>(choice =>
    {
        // The choice goes through the bound property setters, so a pick runs the same path as a
        // direct set. A card on neither strip is ignored.
        if (CategoryChoices.Contains(choice))
        {
            BoardCategory = choice;
        }
        else if (VerifiedChoices.Contains(choice))
        {
            BoardVerified = choice;
        }
    });

    /// <summary>Marks the chosen card among one strip's choices.</summary>
    private static void Mark(IEnumerable<FilterChoice> choices, FilterChoice chosen)
    {
        foreach (FilterChoice choice in choices)
        {
            // Compares by reference, so only the exact chosen instance is marked even if two cards
            // carry equal values.
            choice.IsSelected = ReferenceEquals(choice, chosen);
        }
    }

    /// <summary>Re-reads every line the standing's reasons sit on.</summary>
    private void RaiseRanking()
    {
        Raise(nameof(HasRanking));
        Raise(nameof(HasRankingReasons));
        Raise(nameof(RankingStandingText));
        Raise(nameof(RankingPendingText));
        Raise(nameof(RankingVerificationText));
        Raise(nameof(RankingFinesText));
        Raise(nameof(RankingMainProfileText));
    }

    /// <summary>The month board for one filter.</summary>
    public Task<CommunityResponse<PeriodBoard>> GetMonthBoardAsync(BoardFilter filter)
    {
        return _client is null
            ? Task.FromResult(new CommunityResponse<PeriodBoard>(CommunityOutcome.SignedOut, null))
            : _client.GetMonthBoardAsync(filter);
    }

    /// <summary>A week's leaderboard for one filter.</summary>
    public Task<CommunityResponse<CommunityLeaderboard>> GetWeekBoardAsync(BoardFilter filter)
    {
        return _client is null
            ? Task.FromResult(new CommunityResponse<CommunityLeaderboard>(CommunityOutcome.SignedOut, null))
            : _client.GetLeaderboardAsync(filter);
    }

    /// <summary>Whether the service answers.</summary>
    public Task<CommunityResponse<CommunityStatus>> GetApiStatusAsync()
    {
        return _client is null
            ? Task.FromResult(new CommunityResponse<CommunityStatus>(CommunityOutcome.SignedOut, null))
            : _client.GetStatusAsync();
    }

    /// <summary>The week's highlights.</summary>
    public Task<CommunityResponse<WeekHighlights>> GetWeekHighlightsAsync()
    {
        return _client is null
            ? Task.FromResult(new CommunityResponse<WeekHighlights>(CommunityOutcome.SignedOut, null))
            : _client.GetHighlightsAsync();
    }

    /// <summary>
    /// One driver's shareable card. <see cref="CommunityOutcome.SignedOut"/> without a client.
    /// </summary>
    public Task<CommunityResponse<DriverCard>> GetCardAsync(string publicId)
    {
        return _client is null
            ? Task.FromResult(new CommunityResponse<DriverCard>(CommunityOutcome.SignedOut, null))
            : _client.GetDriverAsync(publicId);
    }

    /// <summary>Raised when a client is attached after construction.</summary>
    public event Action? ClientAttached;

    /// <summary>Reads the cards page and the seasons page again through the current client.</summary>
    public Task RefreshCardsAndSeasonsAsync()
    {
        return _client is null ? Task.CompletedTask : RefreshCardsInfoAsync(_client);
    }

    /// <summary>What every account-bound read answers as long as no client was built yet.</summary>
    private CommunityResponse<T> SignedOut<T>() where T : class
    {
        return new CommunityResponse<T>(CommunityOutcome.SignedOut, null);
    }

    /// <summary>The reward rules the service publishes.</summary>
    public async Task<CommunityResponse<RewardRulesView>> GetRewardRulesAsync()
    {
        // Reward rules are public, so any attached client is enough. The reads that follow also
        // need IsConnected.
        return _client is { } client
            ? await client.GetRewardRulesAsync()
            : SignedOut<RewardRulesView>();
    }

    /// <summary>The viewer's own rewards.</summary>
    public async Task<CommunityResponse<RewardsMe>> GetRewardsAsync()
    {
        // A client may exist while the viewer is not connected; account-bound calls then answer
        // SignInRequired without reaching the service.
        return _client is { } client && IsConnected
            ? await client.GetRewardsAsync()
            : SignedOut<RewardsMe>();
    }

    /// <summary>Sends one heartbeat and returns the service's answer.</summary>
    public async Task<CommunityResponse<HeartbeatResult>> SendHeartbeatAsync(HeartbeatRequest heartbeat)
    {
        return _client is { } client && IsConnected
            ? await client.SendHeartbeatAsync(heartbeat)
            : SignedOut<HeartbeatResult>();
    }

    /// <summary>Records the viewer's rewards consent for one version of the rules.</summary>
    public async Task<CommunityResponse<RewardsMe>> SetRewardsConsentAsync(int version, bool eligible)
    {
        return _client is { } client && IsConnected
            ? await client.SetRewardsConsentAsync(version, eligible)
            : SignedOut<RewardsMe>();
    }

    /// <summary>Opens a candy draw and reports what it gave.</summary>
    public async Task<CommunityResponse<RewardDrawView>> OpenCandyAsync()
    {
        return _client is { } client && IsConnected
            ? await client.OpenCandyAsync()
            : SignedOut<RewardDrawView>();
    }

    /// <summary>Tries a caviar draw and reports what it gave.</summary>
    public async Task<CommunityResponse<RewardDrawView>> TryCaviarAsync()
    {
        return _client is { } client && IsConnected
            ? await client.TryCaviarAsync()
            : SignedOut<RewardDrawView>();
    }

    /// <summary>The question of one prize.</summary>
    public async Task<CommunityResponse<PrizeQuestion>> GetPrizeQuestionAsync(long seq)
    {
        return _client is { } client && IsConnected
            ? await client.GetPrizeQuestionAsync(seq)
            : SignedOut<PrizeQuestion>();
    }

    /// <summary>The key of one prize, given the viewer's answer, if any.</summary>
    public async Task<CommunityResponse<PrizeKey>> GetPrizeKeyAsync(long seq, int? answer)
    {
        return _client is { } client && IsConnected
            ? await client.GetPrizeKeyAsync(seq, answer)
            : SignedOut<PrizeKey>();
    }

    /// <summary>A code to link the viewer's Discord account.</summary>
    public async Task<CommunityResponse<DiscordLinkCode>> GetDiscordLinkCodeAsync()
    {
        return _client is { } client && IsConnected
            ? await client.GetDiscordLinkCodeAsync()
            : SignedOut<DiscordLinkCode>();
    }

    /// <summary>Removes the viewer's Discord link.</summary>
    public async Task<CommunityResponse<RewardsMe>> UnlinkDiscordAsync()
    {
        return _client is { } client && IsConnected
            ? await client.UnlinkDiscordAsync()
            : SignedOut<RewardsMe>();
    }

    /// <summary>Whether any season has opened at all, so the Seasons tab exists at all.</summary>
    public bool AreSeasonsOpen
    {
        get => _areSeasonsOpen;
        private set => Set(ref _areSeasonsOpen, value);
    }

    /// <summary>The season report the page is showing, or null.</summary>
    public SeasonPodiums? SeasonPodiumsShown => _seasonPodiums;

    /// <summary>The seasons the chooser can open, once listed.</summary>
    public SeasonsView? SeasonList => _seasonsView;

    /// <summary>The label of the chosen season, if any.</summary>
    public string? SelectedSeasonLabel => _season?.Value;

    /// <summary>The small kicker above a season page and above its chooser.</summary>
    public string SeasonKicker => Messages.SeasonKicker(UiEnglish);

    /// <summary>The label of the past seasons' chips.</summary>
    public string SeasonPastChips => Messages.SeasonPastChips(UiEnglish);

    /// <summary>The current season then past ones, as the season chooser strip shows them; empty while there are none.</summary>
    public IReadOnlyList<FilterChoice> SeasonChoices
    {
        get => _seasonChoices;
        private set => Set(ref _seasonChoices, value);
    }

    /// <summary>The shown season's title, in upper case; null until the season's report settles.</summary>
    public string? SeasonTitle => _seasonPodiums is { } podiums
        ? Messages.SeasonName(podiums.Season.Label, UiEnglish).ToUpperInvariant()
        : null;

    /// <summary>How the season stands against now; null until the season settles.</summary>
    public string? SeasonStatusText => _seasonPodiums is { } podiums
        ? Messages.SeasonStatus(podiums.Season, DateTimeOffset.UtcNow, UiEnglish)
        : null;

    /// <summary>How a season ranks; null until the season settles.</summary>
    public string? SeasonRuleText => _seasonPodiums is { } podiums
        ? Messages.SeasonRule(podiums, UiEnglish)
        : null;

    /// <summary>Every board of the shown season, already under the shown filter.</summary>
    public IReadOnlyList<SeasonBoardView> SeasonBoards => _seasonPodiums is { } podiums
        ? podiums.Boards
            .Where(board => (ShownFilter.Category is not { } category || category == board.Category)
                && (ShownFilter.Verified is null || ShownFilter.AllowsVerified(board.Verified)))
            .Select(board => new SeasonBoardView(
                Messages.SeasonBoardTitle(board),
                board.Podium.Select(Messages.SeasonLine).ToArray()))
            .ToArray()
        : Array.Empty<SeasonBoardView>();

    /// <summary>
    /// Why the page is empty, or null while it is not: a season that could not be read, or
    /// one with no board under the shown filter.
    /// </summary>
    public string? SeasonNotice
    {
        // An explicit notice, such as an unreadable season, wins. Otherwise the empty-season text
        // shows only once a report is held and the filter leaves none of its boards.
        get => _seasonNotice ?? (_seasonPodiums is not null && SeasonBoards.Count == 0 ? Messages.SeasonEmpty(UiEnglish) : null);
        private set => Set(ref _seasonNotice, value);
    }

    /// <summary>Picks the season the Seasons page shows, named by the chooser card it carries.</summary>
    public ICommand ChooseSeasonCommand => _chooseSeason ??= new RelayCommand<FilterChoice>(choice =>
    {
        if (choice is not null && SeasonChoices.Contains(choice))
        {
            _season = choice;
            Mark(SeasonChoices, choice);
            RefreshSeasonAsync();
        }
    });

    /// <summary>Rebuilds the season chooser from the service, and reads the chosen season's report when one is left.</summary>
    private async Task RefreshSeasonsAsync(CommunityApiClient client, bool open)
    {
        // Set first so the Seasons tab follows the service's flag even when the list read below
        // fails.
        AreSeasonsOpen = open;
        if (!open)
        {
            SeasonChoices = Array.Empty<FilterChoice>();
            _seasonsView = null;
            _season = null;
            SetSeason(null, null);
            return;
        }
        CommunityResponse<SeasonsView> listed = await client.GetSeasonsAsync();
        if (!listed.IsOk)
        {
            // NotFound clears the page without a notice, while other failures say the season is
            // unavailable. In both cases the previous chooser and list are left as they were.
            SetSeason(null, listed.Status == HttpStatusCode.NotFound ? null : Messages.SeasonUnavailable(UiEnglish));
            return;
        }
        SeasonsView view = listed.Value!;
        _seasonsView = view;
        FilterChoice[] choices =
        [
            new FilterChoice(view.Current.Label, Messages.SeasonMonth(view.Current.Label, UiEnglish)),
            .. view.Past.Select(past => new FilterChoice(past.Label, Messages.SeasonMonth(past.Label, UiEnglish)))
        ];
        SeasonChoices = choices;
        // Keeps the viewer's season across a rebuild by matching its label; a season no longer
        // listed falls back to the current one.
        _season = choices.FirstOrDefault(choice => choice.Value == _season?.Value) ?? choices[0];
        Mark(choices, _season);
        await RefreshSeasonAsync();
    }

    /// <summary>Reads the report of the chosen season; a newer request supersedes an older one.</summary>
    private async Task RefreshSeasonAsync()
    {
        if (_client is not { } client || _season is not { } season)
        {
            return;
        }
        // Every request takes a new number. Only the latest one to be asked may fill the page, so
        // a slow older answer arriving late is dropped. For example, asks 3 then 4: if 3 answers
        // after 4, it finds _seasonAsk at 4 and returns.
        int ask = ++_seasonAsk;
        CommunityResponse<SeasonPodiums> read = await client.GetSeasonAsync(season.Value);
        if (ask != _seasonAsk)
        {
            return;
        }
        // A failed read clears the podiums, so the notice, not a stale report, explains the page.
        SetSeason(read.IsOk ? read.Value : null, read.IsOk ? null : Messages.SeasonUnavailable(UiEnglish));
    }

    /// <summary>Fills the page, or explains why there is none, and puts its bound lines in reach.</summary>
    private void SetSeason(SeasonPodiums? podiums, string? notice)
    {
        _seasonPodiums = podiums;
        _seasonNotice = notice;
        RaiseSeason();
    }

    /// <summary>Re-reads every line the season page shows, whichever season it holds.</summary>
    private void RaiseSeason()
    {
        Raise(nameof(SeasonTitle));
        Raise(nameof(SeasonStatusText));
        Raise(nameof(SeasonRuleText));
        Raise(nameof(SeasonBoards));
        Raise(nameof(SeasonPodiumsShown));
        Raise(nameof(SelectedSeasonLabel));
        Raise(nameof(SeasonNotice));
        // Company boards hang on the shown season as well, so they are re-read with it.
        Raise(nameof(SeasonCompanyBoards));
        Raise(nameof(HasSeasonCompanies));
    }

    /// <summary>True for a connected staff viewer, or while the staff sample is shown.</summary>
    public bool IsStaff => _staffSample || (IsConnected && Viewer.IsStaff);

    /// <summary>The streamer cards the staff panel lists.</summary>
    public ObservableCollection<StaffStreamerCard> StaffCards { get; }

    /// <summary>Whether any card is there to be shown.</summary>
    public bool HasStaffCards => StaffCards.Count > 0;

    /// <summary>True only when the streamers section is showing, nothing is loading, no card is listed and there is no message.</summary>
    public bool IsStaffEmpty => IsStreamersSection && !IsStaffLoading && StaffCards.Count == 0 && StaffMessage is null;

    /// <summary>Whether the staff panel is open.</summary>
    public bool IsStaffOpen
    {
        get => _isStaffOpen;
        set => Set(ref _isStaffOpen, value);
    }

    /// <summary>True while the staff panel's data is being fetched.</summary>
    public bool IsStaffLoading
    {
        get => _isStaffLoading;
        private set
        {
            // The dependent flags are raised only when the value really changed, which Set
            // reports.
            if (Set(ref _isStaffLoading, value))
            {
                // A finished load can turn an empty list into the empty state, so that flag is
                // re-read here.
                Raise(nameof(IsStaffEmpty));
                Raise(nameof(HasNoStaffJournal));
            }
        }
    }

    /// <summary>The one message the staff panel shows instead of a list, or null.</summary>
    public string? StaffMessage
    {
        get => _staffMessage;
        private set
        {
            if (Set(ref _staffMessage, value))
            {
                Raise(nameof(IsStaffEmpty));
            }
        }
    }

    /// <summary>The open reason form's draft, or null when none is open.</summary>
    public StaffReasonDraft? StaffDraft
    {
        get => _staffDraft;
        private set
        {
            if (Set(ref _staffDraft, value))
            {
                Raise(nameof(HasStaffDraft));
            }
        }
    }

    /// <summary>True while a reason form is open.</summary>
    public bool HasStaffDraft => StaffDraft is not null;

    /// <summary>The panel's own heading.</summary>
    public string StaffTitle => "Inscriptions des streamers";

}
