/*
 * Builds the company-management, company-browsing and ranking parts of the community view model
 * from the latest identity, company, company list and ranking snapshots. FillManagement works out
 * the user's rights and rebuilds the request, crew and successor rows, then calls FillCompanyList,
 * which ends by calling FillCompanyFocus, so one call refreshes all three areas in that order. Row
 * commands wrap server calls in RunAsync and ActAsync with a success message. Fields such as
 * _transferTo, _successor, _focus and _filterChosen keep the user's choices between rebuilds, and
 * each rebuild keeps or drops them against the new data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed partial class CommunityViewModel : ObservableObject
{
    private void FillManagement(MeView me, CompanyView? company)
    {
        // Only the company's creator counts as manager, and a null company leaves every right
        // below false.
        var isManager = company != null && company.CreatorPublicId == me.PublicId;
        // Deputies exist only with HasRolesAndIdentity; without it nobody is deputy even if a role reads so.
        var isDeputy = company != null && company.HasRolesAndIdentity
            && company.Members.Any(member => member.PublicId == me.PublicId && member.Role == "deputy");
        // canManage can only be true when company is non-null, which is why the later company!
        // dereferences hold.
        var canManage = isManager || isDeputy;

        // The user's own outgoing requests; each row's command withdraws that request, and a null
        // JoinRequests gives an empty list.
        Replace(MyRequests, (me?.JoinRequests ?? Array.Empty<JoinRequestView>()).Select(request => new InvitationRow(
            Messages.CompanyMyRequestLine(request),
            null,
            null,
            new RelayCommand(() => RunAsync(() => ActAsync(
                client => client.CancelJoinRequestAsync(request.Id),
                "Demande retirée."))),
            "Accepter",
            null)));

        // Plain members get an empty list here, so they never see other people's pending requests.
        IReadOnlyList<JoinRequestView> pending = canManage
            ? company!.PendingRequests ?? Array.Empty<JoinRequestView>()
            : Array.Empty<JoinRequestView>();
        // Each row gets separate accept and decline commands, and each success message names the
        // requester.
        Replace(Requests, pending.Select(request => new RequestRow(
            request.DisplayName,
            request.Message,
            Messages.CompanyRequestWhen(request),
            new RelayCommand(() => RunAsync(() => ActAsync(
                client => client.AcceptJoinRequestAsync(request.Id),
                Messages.CompanyRequestAccepted(request.DisplayName)))),
            new RelayCommand(() => RunAsync(() => ActAsync(
                client => client.DeclineJoinRequestAsync(request.Id),
                Messages.CompanyRequestDeclined(request.DisplayName)))))));

        // Crew rows are likewise only built for a manager or deputy; everyone else gets none.
        IReadOnlyList<CompanyMemberView> members = canManage
            ? company!.Members
            : Array.Empty<CompanyMemberView>();
        // The user is left out of their own crew list, and the tag prefers INACTIF over the deputy
        // label when both apply.
        Replace(Crew, members
            .Where(member => member.PublicId != me.PublicId)
            .Select(member => new CrewRow(
                member.DisplayName,
                new RelayCommand(() => AskTransfer(member)),
                new RelayCommand(() => RunAsync(() => ActAsync(
                    client => client.KickAsync(member.PublicId),
                    Messages.CompanyKicked(member.DisplayName)))),
                member.IsInactive ? "INACTIF"
                    : member.Role == "deputy" ? Messages.CompanyRoleDeputy(UiEnglish)
                    : null,
                isManager,
                isManager || member.Role == "driver",
                isManager && company!.HasRolesAndIdentity ? RoleCommandFor(member) : null,
                member.Role == "deputy"
                    ? Messages.CompanyRemoveDeputy(UiEnglish)
                    : Messages.CompanyMakeDeputy(UiEnglish))));

        // A pending transfer is dropped when the user is no longer manager or the chosen member
        // has left, so a stale confirmation never survives a refresh.
        if (_transferTo is { } chosen
            && (!isManager || !company!.Members.Any(member => member.PublicId == chosen.PublicId)))
        {
            AskTransfer(null);
        }

        // The leave confirmation closes as soon as CompanyMoves.IsDriver stops holding for the
        // user.
        if (!CompanyMoves.IsDriver(me)) { IsConfirmingLeave = false; }

        var successors = CompanyMoves.Successors(me);
        // Keeps the previously picked successor if still eligible, else the first one; the panel
        // stays open only for a manager already stepping down.
        ChooseSuccessor(
            successors.FirstOrDefault(member => member.PublicId == _successor?.PublicId) ?? successors.FirstOrDefault(),
            isManager && IsSteppingDown);
        FillCompanyList();
    }

    /// <summary>
    /// Rebuilds the successor rows from Me, marking the chosen one, and each row calls back here
    /// with open true so clicking a name also opens the panel.
    /// </summary>
    private void ChooseSuccessor(CompanyMemberView? successor, bool open)
    {
        _successor = successor;
        Replace(Successors, CompanyMoves.Successors(Me).Select(member => new SuccessorRow(
            member.DisplayName,
            member.PublicId == successor?.PublicId,
            new RelayCommand(() => ChooseSuccessor(member, true)))));
        IsSteppingDown = open;
        Raise(nameof(HasSuccessors));
        Raise(nameof(StepDownQuestion));
        Raise(nameof(StepDownConfirmText));
    }

    private async Task StepDownAsync()
    {
        // The choice is copied before the panel closes, so the call and its message use the same
        // successor.
        var successor = _successor;
        IsSteppingDown = false;
        // With no successor the second argument is true and the message reports the company as
        // dissolved.
        await ActAsync(
            client => client.StepDownAsync(successor?.PublicId, successor == null),
            successor == null ? "Compagnie dissoute." : Messages.CompanySteppedDown(successor.DisplayName));
    }

    private void FillCompanyList()
    {
        var me = _me;
        // Ids of companies the user already asked to join or was invited by, used below to pick
        // each row's status.
        var requested = (me?.JoinRequests ?? Array.Empty<JoinRequestView>())
            .Select(request => request.CompanyId)
            .ToHashSet();
        var invitedBy = (me?.Invitations ?? Array.Empty<InvitationView>())
            .Select(invitation => invitation.CompanyId)
            .ToHashSet();

        // Rows are only built while CanBrowseCompanies holds; otherwise the list is cleared.
        IReadOnlyList<CompanySummary> companies = CanBrowseCompanies
            ? _companyList!
            : Array.Empty<CompanySummary>();
        Replace(Companies, companies
            .Where(company => company.Id != me?.Company?.Id)
            .Select(company =>
            {
                // Status precedence is request sent, then invited, then inactive, then full; for
                // example a full company the user asked to join shows DEMANDE ENVOYÉE.
                var status = requested.Contains(company.Id) ? "DEMANDE ENVOYÉE"
                    : invitedBy.Contains(company.Id) ? "T'A INVITÉ"
                    : company.IsInactive ? "INACTIVE"
                    : company.Members >= company.MaxMembers ? "PLEINE"
                    : null;
                return new CompanyListRow(
                    company.Name + "  [" + company.Tag + "]",
                    Messages.CompanySeats(company.Members, company.MaxMembers),
                    status,
                    status == null
                        ? new RelayCommand(() => RunAsync(() => RequestToJoinAsync(company.Id)))
                        : null,
                    company.Id == _focus?.Company.Id,
                    CompanyLook.BrushOf(company.Colour),
                    CompanyLook.EmblemOf(company.Emblem));
            }));
        Raise(nameof(HasCompanies));
        // The focus card is rebuilt last so it reads the same data as the list.
        FillCompanyFocus();
    }

    /// <summary>
    /// Points the company page at a driver's company and asks for the page to be shown.
    /// </summary>
    public void ShowCompanyOf(string driverName, DriverCompany company)
    {
        // Closes the driver panel, then sets the focus and rebuilds the list so the highlighted
        // row and focus card appear before the page is requested and the list is read again.
        IsDriverOpen = false;

        _focus = (driverName, company);
        FillCompanyList();
        CompanyPageRequested?.Invoke();
        RefreshCompanyListAsync();
    }

    public CompanyFocusView? FocusedCompany
    {
        get => _focusedCompany;
        private set
        {
            // HasFocusedCompany is raised only when the card actually changes.
            if (Set(ref _focusedCompany, value, nameof(FocusedCompany))) { Raise(nameof(HasFocusedCompany)); }
        }
    }

    public bool HasFocusedCompany => FocusedCompany != null;

    public ICommand CloseCompanyFocusCommand { get; private set; } = null!;

    public void ClearCompanyFocus()
    {
        // Nothing is rebuilt when no company is focused.
        if (_focus == null) { return; }

        _focus = null;
        FillCompanyList();
    }

    private void FillCompanyFocus()
    {
        // CompanyFocus.For combines the pointed company with the list, board and identity.
        var focus = _focus is { } pointed
            ? CompanyFocus.For(pointed.Company, pointed.Name, _companyList, _board, _me)
            : null;

        // The card is only shown for a company that is not the user's own; seats text needs both
        // counts known, and joining needs CanAskToJoin plus a live connection.
        FocusedCompany = focus is { IsMine: false }
            ? new CompanyFocusView(
                Messages.CompanyFocusKicker(focus),
                Messages.CompanyFocusTitle(focus),
                focus.Members is { } members && focus.MaxMembers is { } max

                    ? Messages.CompanySeats(members, max)
                    : null,
                Messages.CompanyFocusWeek(focus),
                focus.HasAsked ? "DEMANDE ENVOYÉE"
                    : focus.IsInactive ? "INACTIVE"
                    : focus.Members >= focus.MaxMembers ? "PLEINE"
                    : null,
                focus.CanAskToJoin && IsConnected

                    ? new RelayCommand(() => RunAsync(() => RequestToJoinAsync(focus.Id)))
                    : null)
            : null;
    }

    private async Task RequestToJoinAsync(long companyId)
    {
        // On success ActAsync takes the new identity, with its requests, and reads the company
        // list again.
        await SendJoinRequestAsync(companyId);
        // Rebuilt here too so the card's status and join command follow the request just sent.
        FillCompanyFocus();
    }

    private RelayCommand RoleCommandFor(CompanyMemberView member)
    {
        // The toggle is decided when the row is built: a deputy row demotes to driver, any other
        // role promotes to deputy.
        var makeDeputy = member.Role != "deputy";
        return new RelayCommand(() => RunAsync(() => ActAsync(
            client => client.SetMemberRoleAsync(member.PublicId, makeDeputy ? "deputy" : "driver"),
            makeDeputy
                ? Messages.CompanyDeputyNamed(member.DisplayName, UiEnglish)
                : Messages.CompanyDeputyRemoved(member.DisplayName, UiEnglish))));
    }

    private void AskTransfer(CompanyMemberView? member)
    {
        // Passing null clears the transfer confirmation.
        _transferTo = member;
        Raise(nameof(IsConfirmingTransfer));
        Raise(nameof(TransferQuestion));
        // Makes WPF query command CanExecute again, since the transfer target changed.
        CommandManager.InvalidateRequerySuggested();
    }

    private async Task TransferAsync()
    {
        if (_transferTo is not { } member) { return; }

        // The confirmation is cleared before awaiting, so a second click during the call finds no
        // target and returns.
        AskTransfer(null);
        await ActAsync(
            client => client.TransferCompanyAsync(member.PublicId),
            Messages.CompanyHandedOver(member.DisplayName));
    }

    private void RaiseManagement()
    {
        // Raised after the lists are rebuilt, since these properties depend on them.
        Raise(nameof(HasMyRequests));
        Raise(nameof(HasRequests));
        Raise(nameof(HasCrew));
        Raise(nameof(HasCompanies));
        Raise(nameof(RequestCount));
        Raise(nameof(RequestCountText));
        Raise(nameof(IsCompanyComplete));
        Raise(nameof(CanLeave));
        Raise(nameof(CanClaim));
        Raise(nameof(SwitchNotice));
    }

    // ---- Ranking -------------------------------------------------------------

    public RankingView? Ranking
    {
        get => _ranking;
        private set
        {
            // Keyed on what the snapshot reads, not on the reference.
            if (RankingView.Same(_ranking, value)) { return; }

            if (Set(ref _ranking, value, nameof(Ranking)))
            {
                // A new ranking resets the filters before listeners are told.
                DefaultFilters();
                RaiseRanking();
                RankingChanged?.Invoke();
            }
        }
    }

    public event Action? RankingChanged;

    /// <summary>
    /// A null or disabled ranking makes every ranking text below null.
    /// </summary>
    public bool HasRanking => _ranking?.Enabled == true;

    public string? RankingStandingText
        => HasRanking ? Messages.RankingStanding(_ranking!, UiEnglish) : null;

    public string? RankingPendingText
        => HasRanking ? Messages.RankingPending(_ranking!, UiEnglish) : null;

    public string? RankingVerificationText
        => HasRanking ? Messages.RankingVerification(_ranking!, UiEnglish) : null;

    public bool HasRankingReasons => RankingNotices.Of(_ranking, lastRunUnseen: false) != null;

    // Null when the reasons text stands in their place.
    public string? RankingFinesText
        => HasRanking && !HasRankingReasons ? Messages.RankingFines(_ranking!, UiEnglish) : null;

    public string? RankingMainProfileText
        => HasRanking && !HasRankingReasons
            ? Messages.RankingMainProfile(_ranking!, UiEnglish)
            : null;

    // ---- Leaderboard filters -------------------------------------------------

    /// <summary>The boxes shown above the board. Each row is one filter.</summary>
    public IReadOnlyList<FilterChoice> CategoryChoices { get; }
    public IReadOnlyList<FilterChoice> VerifiedChoices { get; }

    public FilterChoice? BoardCategory
    {
        get => _boardCategory;
        set
        {
            if (Set(ref _boardCategory, value, nameof(BoardCategory)))
            {
                Mark(CategoryChoices, value);
                // Marking the choice stops RefreshFilteredBoardAsync from replacing it with the
                // opening filter.
                _filterChosen = true;
                RefreshChosenFilterAsync();
            }
        }
    }

    public FilterChoice? BoardVerified
    {
        get => _boardVerified;
        set
        {
            if (Set(ref _boardVerified, value, nameof(BoardVerified)))
            {
                Mark(VerifiedChoices, value);
                _filterChosen = true;
                RefreshChosenFilterAsync();
            }
        }
    }

    /// <summary>The same pair, named the way the rankings module wants them.</summary>
    public BoardFilter ShownFilter
        => !HasRanking && !_filterChosen
            ? BoardFilter.All
            : new BoardFilter(_boardCategory?.Value, _boardVerified?.Value);

    /// <summary>What the board shows: the real list never leaves memory.</summary>
    public CommunityLeaderboard? ShownBoard
        => ShownFilter.IsAll ? _board : _filteredBoard;

    public string? RankingWidenedText
        => HasRanking && _widenedFrom is { } widened
            ? Messages.RankingWidened(widened, UiEnglish)
            : null;

    /// <summary>
    /// True when a filtered query settled and nobody is on it.
    /// </summary>
    public bool IsFilteredBoardEmpty
        => HasRanking && !ShownFilter.IsAll
            && _filteredBoard is not null
            && BoardOpening.IsEmpty(_filteredBoard);

    public string RankingBoardEmptyTitle
        => "PERSONNE DANS CE CLASSEMENT CETTE SEMAINE";

    public string RankingBoardEmptyText
        => Messages.RankingBoardEmptyText(ShownFilter);

    public async Task RefreshRankingAsync()
    {
        // While a sample ranking is set, the server is not read.
        if (_sampleRanking is not null) { return; }

        var client = _client;
        if (client == null || !IsConnected) { Ranking = null; return; }

        var response = await client.GetRankingAsync();
        // Only not-found and signed-out clear the ranking; other failures keep the last one.
        if (response.IsOk) { Ranking = response.Value; }
        else if (response.Status == HttpStatusCode.NotFound
                 || response.Outcome == CommunityOutcome.SignedOut)
        { Ranking = null; }
    }

    public async Task<CommunityResponse<RankingView>> SetFreshStartAsync(bool freshStart)
    {
        var client = _client;
        if (client == null || !IsConnected)
        {
            // Without a client or connection the caller gets a signed-out response with no value.
            return new CommunityResponse<RankingView>(CommunityOutcome.SignedOut, null, null, null);
        }

        var response = await client.SetFreshStartAsync(freshStart);
        if (response.IsOk)
        {
            Ranking = response.Value;
            // A changed fresh-start choice changes the ranking, so the board is read again.
            RefreshBoardAsync(true);
        }

        return response;
    }

    private async Task RefreshFilteredBoardAsync(Func<BoardFilter, Task<CommunityResponse<CommunityLeaderboard>>> read)
    {
        // No ranking and no chosen filter means nothing is filtered.
        if (!HasRanking && !_filterChosen)
        {
            _filteredBoard = null;
            _widenedFrom = null;
            return;
        }

        // Opening path: before the user picks, the board tries the filter matching the user's own
        // ranking.
        if (!_filterChosen && HasRanking && _ranking is { } ranking)
        {
            var own = BoardOpening.OwnFilter(ranking);
            var byOwn = await read(own);
            // The result is dropped if the read failed, the user picked a filter meanwhile or the
            // ranking changed during the await.
            if (!byOwn.IsOk || _filterChosen || _ranking != ranking) { return; }

            // The &= keeps _everyoneKept true only while every own-filter read has come back
            // empty.
            _everyoneKept &= BoardOpening.IsEmpty(byOwn.Value);
            // Widens to All when BoardOpening.Widens says so or _everyoneKept holds, and records
            // the narrower filter for the widened notice.
            var widens = BoardOpening.Widens(byOwn.Value, _board) || _everyoneKept;
            _widenedFrom = widens ? own : null;
            Select(widens ? BoardFilter.All : own);
            _filteredBoard = widens ? null : byOwn.Value;
            RaiseBoardFilters();
            FillCompanyBoards();
            BoardChanged?.Invoke();
            return;
        }

        // Chosen-filter path: any earlier widened notice no longer applies.
        _widenedFrom = null;
        var filter = ShownFilter;
        // All needs no read, since ShownBoard then shows _board.
        if (filter.IsAll)
        {
            _filteredBoard = null;
            RaiseBoardFilters();
            FillCompanyBoards();
            BoardChanged?.Invoke();
            return;
        }

        var response = await read(filter);
        // A response is only applied if the filter did not change while it was awaited.
        if (response.IsOk && filter == ShownFilter)
        {
            _filteredBoard = response.Value;
            RaiseBoardFilters();
            FillCompanyBoards();
            BoardChanged?.Invoke();
        }
    }
}
