/*
 * Part of the Community view model. The five access calls only reach the service while a client
 * exists and the page is connected; otherwise they return a signed-out result without a request.
 * The drivers' and companies' cards sit behind opening flags and commands. A company card is
 * loaded asynchronously, and a request counter drops any answer that arrives after a newer
 * request. The hide-from-worst option is saved in the background and rolled back if the service
 * refuses it. The constructor wires up the settings delegates, the empty collections, the filter
 * strips and the commands, and the last section drives the company's identity and renaming.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Geometry = System.Windows.Media.Geometry;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The Community tab: the leaderboard, the signed-in driver's own standing, the drivers' and companies'
/// cards, and the access area. It talks to the service through the caller's Steam login. When the
/// driver's company has its roles and identity, the company's colour and emblem, its renaming and the deputy's corner
/// open as well.
/// </summary>
public sealed partial class CommunityViewModel : ObservableObject
{
    // ---- Access: terms, file grants and the Discord link, each only while signed in. ----------------
    public async Task<CommunityResponse<AccessView>> GetAccessAsync()
    {
        // The client is read once into a local, so the null check and the call below use the same
        // instance even if _client is replaced while this runs.
        var access = _client;
        return access != null && IsConnected
            ? await access.GetAccessAsync(CancellationToken.None)
            : SignedOut<AccessView>();
    }

    /// <summary>
    /// The terms version and the age answer are passed through unchanged; signed out, the caller
    /// gets a signed-out result and nothing is sent.
    /// </summary>
    public async Task<CommunityResponse<AccessView>> SetAccessTermsAsync(int version, bool sixteenOrOlder)
    {
        var access = _client;
        return access != null && IsConnected
            ? await access.SetAccessTermsAsync(version, sixteenOrOlder, CancellationToken.None)
            : SignedOut<AccessView>();
    }

    /// <summary>
    /// This is the only access call that takes the caller's cancellation token; the others pass
    /// CancellationToken.None and cannot be cancelled.
    /// </summary>
    public async Task<CommunityResponse<AccessGrants>> GetAccessGrantsAsync(
        IReadOnlyList<AccessGrantFile> files, CancellationToken cancellation)
    {
        var access = _client;
        return access != null && IsConnected
            ? await access.GetAccessGrantsAsync(files, cancellation)
            : SignedOut<AccessGrants>();
    }

    public async Task<CommunityResponse<DiscordLinkCode>> GetAccessDiscordCodeAsync()
    {
        var access = _client;
        return access != null && IsConnected
            ? await access.GetAccessDiscordCodeAsync(CancellationToken.None)
            : SignedOut<DiscordLinkCode>();
    }

    public async Task<CommunityResponse<AccessView>> UnlinkAccessDiscordAsync()
    {
        var access = _client;
        return access != null && IsConnected
            ? await access.UnlinkAccessDiscordAsync(CancellationToken.None)
            : SignedOut<AccessView>();
    }

    // The drivers' cards.

    private DateTimeOffset _cardsInfoAt;
    /// <summary>
    /// These back the panel flags; each is read by ShowsHideFromWorst.
    /// </summary>
    private bool _areCardsOpen, _areHighlightsOpen, _hideFromWorst;

    public bool AreCardsOpen
    {
        get => _areCardsOpen;
        private set
        {
            // Set is checked so the work below runs only on a real change. The company boards are
            // refilled before BoardChanged fires, so its handlers see boards that match the new
            // state.
            if (Set(ref _areCardsOpen, value))
            {
                FillCompanyBoards();

                BoardChanged?.Invoke();
                Raise(nameof(ShowsHideFromWorst));
            }
        }
    }

    public bool AreHighlightsOpen
    {
        get => _areHighlightsOpen;
        private set
        {
            // ShowsHideFromWorst is derived from this flag, so its binding is refreshed by hand.
            if (Set(ref _areHighlightsOpen, value)) Raise(nameof(ShowsHideFromWorst));
        }
    }

    /// <summary>Hide-from-worst shows while the cards or the highlights are open, and never while
    /// signed out.</summary>
    public bool ShowsHideFromWorst => (AreHighlightsOpen || AreCardsOpen) && IsConnected;

    /// <summary>
    /// Each text is looked up on every read for the current UiEnglish choice, so these follow a
    /// language switch once they are raised again.
    /// </summary>
    public string HideFromWorstLabel => Messages.HideFromWorstLabelFor(UiEnglish);
    public string HideFromWorstText => Messages.HideFromWorstTextFor(UiEnglish);

    public string CardStandingKickerText => Messages.CardStandingKicker(UiEnglish);

    public string CardWeekPlacesText => Messages.CardWeekPlaces(UiEnglish);

    public string CardMonthPlacesText => Messages.CardMonthPlaces(UiEnglish);

    public string CardNoPlacesText => Messages.CardNoPlaces(UiEnglish);

    public string CardBestKickerText => Messages.CardBestKicker(UiEnglish);

    public string CompanyCardKickerText => Messages.CompanyCardKicker(UiEnglish);

    public string CompanyCardDriversText => Messages.CompanyCardDrivers(UiEnglish);

    public bool HideFromWorst
    {
        get => _hideFromWorst;
        set
        {
            // The save runs in the background and is not awaited; any failure is handled inside
            // SaveHideFromWorstAsync, which reverts the flag.
            if (Set(ref _hideFromWorst, value)) _ = SaveHideFromWorstAsync(value);
        }
    }

    private bool _isCompanyCardOpen;
    private CompanyCardView? _companyCardView;
    private string? _companyCardNotice;
    private int _companyCardAsk;

    public bool IsCompanyCardOpen { get => _isCompanyCardOpen; private set => Set(ref _isCompanyCardOpen, value); }

    public CompanyCardView? CompanyCardView
    {
        get => _companyCardView;
        // HasCompanyCardView depends on this value, so it is raised with it.
        private set { if (Set(ref _companyCardView, value)) Raise(nameof(HasCompanyCardView)); }
    }

    /// <summary>The current shape of that content (or none) — never a stored answer, so a re-ask cannot
    /// leave the two out of step.</summary>
    public bool HasCompanyCardView => CompanyCardView is not null;

    public string? CompanyCardNotice { get => _companyCardNotice; private set => Set(ref _companyCardNotice, value); }

    /// <summary>
    /// These start as null! and are assigned in CreateCardCommands, which the constructor always
    /// calls.
    /// </summary>
    public System.Windows.Input.ICommand OpenBoardRowCommand { get; private set; } = null!;
    public System.Windows.Input.ICommand CloseCompanyCardCommand { get; private set; } = null!;
    public System.Windows.Input.ICommand OpenDriverCompanyCardCommand { get; private set; } = null!;

    private void CreateCardCommands()
    {
        // A row with a non-empty public id opens that driver. Otherwise a row with a company id
        // opens the company card. A row with neither, or a null row, does nothing.
        OpenBoardRowCommand = new RelayCommand<BoardRow>(row =>
        {
            if (!string.IsNullOrEmpty(row?.PublicId)) _ = OpenDriverAsync(row!.PublicId!);
            else if (row?.CompanyId is long company) _ = OpenCompanyCardAsync(company);
        });
        CloseCompanyCardCommand = new RelayCommand(() => IsCompanyCardOpen = false);
        // The driver panel is closed and its staff state reset before the company card opens, so
        // the driver view does not stay open behind the card. A driver without a company does
        // nothing.
        OpenDriverCompanyCardCommand = new RelayCommand(() =>
        {
            if (DriverView is { } driver && driver.CompanyOf is { } company)
            {
                IsDriverOpen = false;
                ResetDriverStaff(null, null);
                _ = OpenCompanyCardAsync(company.Id);
            }
        });
    }

    /// <summary>
    /// Signed out, it returns without sending and without reverting, so the local value stays as
    /// set.
    /// </summary>
    private async Task SaveHideFromWorstAsync(bool hide)
    {
        var cards = _client;
        if (cards is null || !IsConnected) return;
        var response = await cards.SetCardOptionsAsync(hide, CancellationToken.None);
        if (!response.IsOk)
        {
            // The field is written directly, not through HideFromWorst, so the revert does not
            // start another save. The property is then raised so the toggle moves back.
            _hideFromWorst = !hide;
            Raise(nameof(HideFromWorst));
            // The refusal is explained through the page's shared Message.
            Message = Explain(response.Outcome, response.ErrorCode, response.Status);
        }
    }

    public async Task OpenCompanyCardAsync(long companyId)
    {
        var cards = _client;
        // Without a client, the card panel is not opened at all. IsConnected is not checked here.
        if (cards is null) return;

        // Each call takes a new ask number. If the company card is opened for A (ask 1) and then
        // for B (ask 2), A's late answer sees 1 ≠ 2 and is dropped, so it cannot overwrite B.
        var ask = ++_companyCardAsk;
        // The previous card is cleared and a waiting notice shown while the request runs.
        CompanyCardView = null; CompanyCardNotice = "Un instant…";
        IsCompanyCardOpen = true;

        var response = await cards.GetCompanyCardAsync(companyId, CancellationToken.None);
        if (ask != _companyCardAsk) return;
        CompanyCardView = response.IsOk ? ToView(response.Value!) : null;
        // A failure with "company_not_found" or "not_found" is shown as the company's card being
        // private. Any other failure is explained from its outcome, code and status.
        CompanyCardNotice = response.IsOk ? null
            : response.ErrorCode is "company_not_found" or "not_found"
                ? Messages.CompanyCardPrivate(UiEnglish)
                : Explain(response.Outcome, response.ErrorCode, response.Status);
    }

    /// <summary>
    /// A pure mapping from the service's card to display text, with no state read or written.
    /// </summary>
    public static CompanyCardView ToView(CompanyCard card)
    {
        // Formats one period's totals into a column of deliveries, distance, revenue, revenue per
        // km and offences.
        CompanyPeriodColumn Column(string title, CompanyTotals totals) => new(
            title, Messages.DriverDeliveries(totals.Deliveries), Messages.FormatKm(totals.DistanceKm),
            Messages.FormatMoney(totals.Revenue), Messages.CompanyRevenuePerKm(totals.RevenuePerKm),
            Messages.CompanyOffences(totals.Offences));
        // For example, the name "Road Kings" with the tag "RK" becomes "ROAD KINGS  [RK]", with
        // two spaces before the bracket.
        var title = $"{card.Name.ToUpperInvariant()}  [{card.Tag}]";
        var kicker = Messages.CompanyCardLine(card);
        // The columns are always week, month, then all time, with fixed headings.
        var columns = new[]
        {
            Column("CETTE SEMAINE", card.Week),
            Column("CE MOIS-CI", card.Month),
            Column("AU TOTAL", card.AllTime)
        };
        // Sorted by ascending rank number, so the best place comes first.
        var ranks = card.Ranks.OrderBy(rank => rank.Rank)
            .Select(rank => new RankChip(Messages.DriverRank(rank.Rank), Messages.DriverRankBoard(rank.Board)))
            .ToArray();
        var trend = Trend(card.RecentWeeks);
        // Each row keeps the driver's public id next to the name and the formatted line.
        var drivers = card.Drivers.Select(driver => new CompanyDriverRow(
            driver.Name, Messages.CompanyCardDriverLine(driver), driver.PublicId)).ToArray();
        return new CompanyCardView(title, kicker, columns, ranks, trend, drivers);
    }

    /// <summary>
    /// The pending identity choice. SaveIdentityCommand compares it with the company's current
    /// colour and emblem.
    /// </summary>
    private string? _chosenColour;
    private string? _chosenEmblem;
    /// <summary>
    /// Set to empty in the constructor before any use.
    /// </summary>
    private string _renameName = null!;
    private string _renameTag = null!;
    private RelayCommand? _saveIdentity;
    private RelayCommand? _rename;
    private readonly MemberCards _memberCards;
    private IReadOnlyList<CompanyMemberView>? _sampleMembers;
    private string? _sampleYou;
    private MemberPermit? _ownPermit;
    private readonly LauncherServices _services;
    private readonly Func<AppSettings> _getSettings;
    private readonly Action<AppSettings> _saveSettings;
    /// <summary>
    /// Captured in the constructor from the current SynchronizationContext; it is null if the
    /// constructor does not run on a thread that has one.
    /// </summary>
    private readonly SynchronizationContext? _ui;
    private readonly HttpClient _http;
    /// <summary>
    /// Null while there is no client; every service call here checks it before use.
    /// </summary>
    private CommunityApiClient? _client;
    private CommunityStatusPoller? _poller;
    private Uri? _apiUrl;
    private ulong? _steamId;
    private bool _isPolling;
    private MeView? _me;
    private CommunityLeaderboard? _board;
    private DateTimeOffset _boardAt;
    private string? _newCompanyName;
    private string? _newCompanyTag;
    private string? _inviteName;
    private bool _isConfirmingDisband;

    private bool _isEraseOpen, _isRestoring;

    private bool _signInOutage;

    private DateTimeOffset _boardOkAt;

    private CommunityViewModel.SampleRanking? _sampleRanking;

    /// <summary>
    /// Path markup strings in WPF's geometry mini-language.
    /// </summary>
    internal const string LongestHaulIcon = "M5,19 A1.6,1.6 0 1 1 4.99,19 Z M5,17.5 C5,12.5 18,15 18,9 M18,9 V2.5 L22,4 L18,5.5";
    internal const string TruckIcon = "M2.5,17 V11.5 L4.5,10.5 H9 V5.5 H13.5 L15,9 V17 M15,11 H21.5 V17 M2.5,17 H21.5 M10.5,7 H13 L13.8,9 H10.5 Z M17,11 V9.5 H20 V11 M6,17 A1.9,1.9 0 1 1 5.99,17 Z M18,17 A1.9,1.9 0 1 1 17.99,17 Z";
    internal const string AverageKmIcon = "M3,18 A9,9 0 0 1 21,18 M12,18 L16.5,11 M5.2,13.8 L6.9,14.8 M12,9 V11 M18.8,13.8 L17.1,14.8";
    internal const string OnTimeIcon = "M12,3 A9,9 0 1 1 11.99,3 Z M12,7 V12 L15.5,14.5";
    internal const string DamageIcon = "M7,3 H17 L16,10 A4,4 0 0 1 8,10 Z M12,14 V20 M8.5,20.5 H15.5 M10.5,4.5 L12.5,7 L11,9";
    internal const string TonnesIcon = "M8.5,8 A3.5,3.5 0 0 1 15.5,8 M4.5,8 H19.5 L21,20.5 H3 Z M9,15 H15";
    internal const string CargoIcon = "M3.5,8.5 H20.5 V20 H3.5 Z M3.5,8.5 L6,4.5 H18 L20.5,8.5 M9.5,12.5 H14.5";
    internal const string RouteIcon = "M6,3 A2.4,2.4 0 1 1 5.99,3 Z M18,14.5 A2.4,2.4 0 1 1 17.99,14.5 Z M6,8 C6,13 18,8.5 18,14.5";
    internal const string DestinationIcon = "M12,21.5 C12,21.5 5,14.5 5,9.5 A7,7 0 0 1 19,9.5 C19,14.5 12,21.5 12,21.5 Z M12,7 A2.5,2.5 0 1 1 11.99,7 Z";

    private int _driverAsk;
    private string? _pendingDriver;
    private const double TrendBarMinHeight = 3d;
    private const double TrendBarMaxHeight = 54d;
    private int _recordAsk;

    private EventView? _event;
    private MyEventStanding? _myEvent;
    private DateTimeOffset _eventAt;
    private bool _isEventOpen;
    private bool _isEventVideoOpen;
    private bool _eventIntroPending;
    private Uri? _eventVideoSource;
    private string? _eventVideoNotice;
    private DispatcherTimer? _eventClock;
    private bool _eventSample;
    private bool _eventSampleNeedsDriving;
    private RelayCommand? _eventShareDriving;
    private RelayCommand? _openEvent;
    private RelayCommand? _closeEvent;
    private RelayCommand? _playEventVideo;
    private RelayCommand? _closeEventVideo;
    private RelayCommand? _openEventVideoInBrowser;

    private DateTimeOffset _meAt;
    private IReadOnlyList<CompanySummary>? _companyList;
    private string? _joinMessage;
    private CompanyMemberView? _transferTo;
    private bool _isConfirmingLeave;
    private bool _isSteppingDown;
    private CompanyMemberView? _successor;
    private (string Name, DriverCompany Company)? _focus;
    private CompanyFocusView? _focusedCompany;

    private RankingView? _ranking;
    private CommunityLeaderboard? _filteredBoard;
    private FilterChoice? _boardCategory;
    private FilterChoice? _boardVerified;
    private bool _filterChosen;
    private BoardFilter? _widenedFrom;
    private bool _everyoneKept;
    /// <summary>
    /// The key comparer is set to ordinal in the constructor; each entry pairs a board with a time.
    /// </summary>
    private readonly Dictionary<string, (CommunityLeaderboard, DateTimeOffset)> _filterKept;
    private RelayCommand<FilterChoice>? _chooseFilter;

    private bool _areSeasonsOpen;
    private IReadOnlyList<FilterChoice>? _seasonChoices;
    private FilterChoice? _season;
    private SeasonPodiums? _seasonPodiums;
    private SeasonsView? _seasonsView;
    private string? _seasonNotice;
    private int _seasonAsk;
    private RelayCommand<FilterChoice>? _chooseSeason;

    private bool _isStaffOpen;
    private bool _isStaffLoading;
    private string? _staffMessage;
    private StaffReasonDraft? _staffDraft;
    private bool _staffCaptureDone;
    private System.Windows.Input.ICommand? _openStaffCommand;
    private System.Windows.Input.ICommand? _closeStaffCommand;
    private System.Windows.Input.ICommand? _refreshStaffCommand;
    private bool _staffCaptureOpened;
    private StaffSection _staffSection;
    private StaffConvoyEditor? _convoyEditor;
    private IReadOnlyList<ConvoyCityOption>? _cityOptions;
    private StaffOffenceDay? _offenceDay;
    private string? _offenceDayAsked;
    private ConvoyCalendar? _convoys;
    private DateTimeOffset _convoysAt;
    private System.Windows.Input.ICommand? _showConvoysCommand;
    private System.Windows.Input.ICommand? _showOffencesCommand;
    private System.Windows.Input.ICommand? _showStreamersCommand;
    private System.Windows.Input.ICommand? _showJournalCommand;
    private System.Windows.Input.ICommand? _newConvoyCommand;
    private System.Windows.Input.ICommand? _offencesYesterdayCommand;
    private System.Windows.Input.ICommand? _offencesTodayCommand;
    private System.Windows.Input.ICommand? _offencesEarlierCommand;
    private System.Windows.Input.ICommand? _openStaffDriverCommand;
    private const int StaffCompanyPages = 10;
    private System.Windows.Input.ICommand? _staffCompaniesCommand;
    private bool _staffCompaniesCaptureDone;
    private bool _staffSample;

    public CommunityViewModel(LauncherServices services, Func<AppSettings> getSettings, Action<AppSettings> saveSettings)
    {
        // The settings are reached through the delegates on every use, not copied here.
        _services = services;
        _getSettings = getSettings;
        _saveSettings = saveSettings;
        // Built on the UI thread: answers that arrive off it are posted back here.
        _ui = SynchronizationContext.Current;
        // Each request has its own timeout in the client's options; this one only bounds a request
        // that hangs past them.
        _http = LauncherHttp.Create(TimeSpan.FromSeconds(30));
        // The member cards helper is owned by this view model for its whole life.
        _memberCards = new MemberCards();
        _filterKept = new Dictionary<string, (CommunityLeaderboard, DateTimeOffset)>(StringComparer.Ordinal);
        // The chained assignment sets both fields to the empty string, so the Trim calls in
        // RenameCommand's CanExecute never meet null.
        _renameName = _renameTag = string.Empty;
        // The company form and join fields start empty rather than null.
        _newCompanyName = _newCompanyTag = _inviteName = _joinMessage = string.Empty;

        // Every bound collection exists before any fill, so Replace and bindings always have an
        // instance.
        IdentityColours = [];
        IdentityEmblems = [];
        EventRows = [];
        EventPrizeLines = [];
        Companies = [];
        MyRequests = [];
        Requests = [];
        Crew = [];
        Successors = [];
        StaffCards = [];

        // The whole board is the first card of the categories and the last of the verified
        // strip: an unknown value falls back on them (Select).
        CategoryChoices =
        [
            new FilterChoice(null!, Messages.RankingAllCategories),
            .. RankingCategory.All.Select(category => new FilterChoice(category.Word, Messages.RankingCategoryShort(category.Word)))
        ];
        // The null-valued "both boards" choice is last, the opposite end from the categories'
        // "all" choice.
        VerifiedChoices =
        [
            new FilterChoice(BoardFilter.VerifiedOnly, Messages.RankingVerifiedOnly),
            new FilterChoice(BoardFilter.UnverifiedOnly, Messages.RankingUnverifiedOnly),
            new FilterChoice(null!, Messages.RankingBothBoards)
        ];
        Select(BoardFilter.All);

        // Each command's CanExecute is re-read by the command; CreateCompanyCommand is also
        // blocked while IsBusy.
        CreateCompanyCommand = new RelayCommand(CreateCompany, () => !IsBusy && CanCreateCompany);
        InviteCommand = new RelayCommand(InviteMember, CanInviteMember);
        LeaveCommand = new RelayCommand(StartLeave, CanStartLeave);
        DisbandCommand = new RelayCommand(StartDisband, CanStartDisband);
        ConfirmDisbandCommand = new RelayCommand(ConfirmDisband, CanConfirmDisband);
        CancelDisbandCommand = new RelayCommand(CancelDisband);
        OpenEraseCommand = new RelayCommand(ShowSignErasure, CanShowSignErasure);
        CancelEraseCommand = new RelayCommand(CancelSignErasure);
        ConfirmEraseCommand = new RelayCommand(EraseSignIn, CanEraseSignIn);
        // The card, management and driver commands are created only here, after the fields they
        // read are set.
        CreateCardCommands();
        CreateManagementCommands();
        CreateDriverCommands();
    }

    /// <summary>A word about the rankings from elsewhere in the launcher, shown as the page's message.</summary>
    public void NotifyRankings(string message) => Message = message;

    // ---- The company system: roles, identity and renaming. -------------------------------------------

    public bool HasRolesAndIdentity => Me?.Company?.HasRolesAndIdentity ?? false;

    /// <summary>
    /// The null-forgiving accesses rely on HasRolesAndIdentity being true only when Me and its company are
    /// present, and on &amp;&amp; short-circuiting.
    /// </summary>
    public bool IsDeputy => HasRolesAndIdentity
        && Me!.Company!.Members.Any(member => member.PublicId == Me.PublicId && member.Role == "deputy");

    /// <summary>
    /// Either the creator or a deputy counts as able to manage.
    /// </summary>
    public bool CanManage => IsCreator || IsDeputy;

    /// <summary>
    /// A deputy sees the deputy lead; everyone else sees the manager lead.
    /// </summary>
    public string ManagementLead => IsDeputy
        ? Messages.CompanyDeputyYou(UiEnglish)
        : Messages.CompanyManagerLead(UiEnglish);

    /// <summary>
    /// Null unless the company has roles and identity and the signed-in driver is its creator, so
    /// the view can hide the line.
    /// </summary>
    public string? DeputyLead => HasRolesAndIdentity && IsCreator ? Messages.CompanyDeputyLead(UiEnglish) : null;

    /// <summary>The company's colour; without one, the application's sodium brush.</summary>
    public Brush CompanyAccent => Me?.Company?.Colour is { } colour
        ? CompanyLook.BrushOf(colour)
        : Application.Current?.TryFindResource("SodiumBrush") as Brush ?? CompanyLook.NoColour;

    /// <summary>
    /// The emblem is looked up from Me's company each time it is read.
    /// </summary>
    public Geometry? CompanyEmblem => CompanyLook.EmblemOf(Me?.Company?.Emblem);

    /// <summary>
    /// Derived from CompanyEmblem, so it agrees with it on every read.
    /// </summary>
    public bool HasCompanyEmblem => CompanyEmblem is not null;

    /// <summary>
    /// Only the creator of a company with roles and identity may edit it; deputies may not.
    /// </summary>
    public bool CanEditIdentity => HasRolesAndIdentity && IsCreator;

    public ObservableCollection<IdentityChoiceRow> IdentityColours { get; }
    public ObservableCollection<IdentityChoiceRow> IdentityEmblems { get; }

    public string IdentityKicker => Messages.CompanyIdentityKicker(UiEnglish);
    public string IdentityLead => Messages.CompanyIdentityLead(UiEnglish);
    public string IdentityColoursTitle => Messages.CompanyIdentityColours(UiEnglish);
    public string IdentityEmblemsTitle => Messages.CompanyIdentityEmblems(UiEnglish);
    public string IdentitySaveText => Messages.CompanyIdentitySave(UiEnglish);

    /// <summary>
    /// Saving is enabled only for a creator with roles and identity when the chosen colour or emblem differs from
    /// what the company already has, so an unchanged identity is never sent.
    /// </summary>
    public System.Windows.Input.ICommand SaveIdentityCommand => _saveIdentity ??= new RelayCommand(
        () => RunAsync(() => ActAsync(
            client => client.SetCompanyIdentityAsync(_chosenColour, _chosenEmblem, CancellationToken.None),
            Messages.CompanyIdentitySaved(UiEnglish))),
        () => !IsBusy && CanEditIdentity
            && (_chosenColour != Me?.Company?.Colour || _chosenEmblem != Me?.Company?.Emblem));

    /// <summary>
    /// A RenameRequired of null counts as false.
    /// </summary>
    public bool IsRenameRequired => HasRolesAndIdentity && Me!.Company!.RenameRequired.GetValueOrDefault();

    /// <summary>
    /// Members of a company that must rename see the notice but cannot rename.
    /// </summary>
    public bool CanRename => IsRenameRequired && IsCreator;

    public string RenameKicker => Messages.CompanyRenameKicker(UiEnglish);

    public string RenameNotice => IsCreator
        ? Messages.CompanyRenameManager(UiEnglish)
        : Messages.CompanyRenameMember(UiEnglish);

    public string RenameNameKicker => Messages.CompanyRenameNameKicker(UiEnglish);
    public string RenameTagKicker => Messages.CompanyRenameTagKicker(UiEnglish);
    public string RenameButtonText => Messages.CompanyRenameButton(UiEnglish);

    public string RenameName { get => _renameName; set => Set(ref _renameName, value); }

    /// <summary>
    /// The tag is stored upper-case, so typing "rk" keeps "RK".
    /// </summary>
    public string RenameTag { get => _renameTag; set => Set(ref _renameTag, value.ToUpperInvariant()); }

    /// <summary>
    /// Built lazily once, like SaveIdentityCommand. The name and tag are trimmed before sending.
    /// </summary>
    public System.Windows.Input.ICommand RenameCommand => _rename ??= new RelayCommand(
        () => RunAsync(async () =>
        {
            await ActAsync(
                client => client.RenameCompanyAsync(RenameName.Trim(), RenameTag.Trim(), CancellationToken.None),
                Messages.CompanyRenamed(UiEnglish));
            // If a rename is still required afterwards, the typed name and tag stay so they can be
            // corrected; otherwise the fields are cleared.
            if (!IsRenameRequired) RenameName = RenameTag = string.Empty;
        }),
        () => !IsBusy && CanRename && RenameName.Trim().Length > 0 && RenameTag.Trim().Length > 0);

    /// <summary>
    /// Without a company or without roles and identity, the chosen colour and emblem are reset and both choice
    /// lists emptied, so no identity choices from an earlier company remain.
    /// </summary>
    private void FillIdentity(CompanyView? company)
    {
        if (company is null || !company.HasRolesAndIdentity)
        {
            _chosenColour = _chosenEmblem = null;
            Replace(IdentityColours, Array.Empty<IdentityChoiceRow>());
            Replace(IdentityEmblems, Array.Empty<IdentityChoiceRow>());
            return;
        }

        // The choices start from the company's current values, so SaveIdentityCommand stays
        // disabled until the colour or the emblem is changed.
        _chosenColour = company.Colour;
        _chosenEmblem = company.Emblem;
        // The choice rows are rebuilt only after both chosen values are set.
        FillIdentityChoices();
    }
}
