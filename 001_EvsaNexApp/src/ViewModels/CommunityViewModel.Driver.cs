/*
 * Drives the driver panel of the community view. Opening a driver by public id, closing the panel
 * or showing a notice all reset the staff section through ResetDriverStaff. The static ToView,
 * Base, Trend, Road and Places turn a DriverCard into display text, chips, bars and rows without
 * any server call. EraseServerDataAsync deletes the player's server data and then clears the
 * matching local preferences. RaiseAll and RaiseCompany re-announce computed properties in bulk
 * and ask WPF to re-check every command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// La fiche d'un pilote et sa carte, l'effacement des données du joueur sur le serveur, et les annonces communes.
/// </summary>
public sealed partial class CommunityViewModel
{
    private bool _isDriverOpen;
    private DriverCardView? _driverView;
    private FicheView? _fiche;
    private string? _ficheNotice;
    public RankingsText PageText =>
        Messages.RankingsPageText(UiEnglish, Messages.RankingsFactsOf(JournalRules.BuiltIn, null, null));

    string? _driverNotice;

    public string EraseAfter =>
        "Tu peux te reconnecter avec Steam et relier ton Discord tout de suite : tu repars de zéro, comme un nouveau joueur. Si ça bloque, ferme le lanceur et rouvre-le.";

    public ICommand OpenEraseCommand { get; }

    public ICommand CancelEraseCommand { get; }

    public ICommand ConfirmEraseCommand { get; }

    /// <summary>
    /// Efface les données du joueur sur le serveur de la communauté, puis oublie chez lui le jeton
    /// d'installation et le partage du journal.
    /// </summary>
    async Task EraseServerDataAsync()
    {
        // The client is copied once so the null check and the call use the same instance even if
        // the field changes during the await.
        var api = _client;
        // Nothing happens without a client or a known Steam id, because the id keys the local
        // preferences cleared below.
        if (api is null || _steamId is not { } steamId)
        {
            return;
        }

        var response = await api.DeleteMyDataAsync(CancellationToken.None);
        // On a refused or failed call only the message changes, so the dialog stays open and the
        // local token and sharing choice are kept.
        if (!response.IsOk)
        {
            Message = Explain(response.Outcome, response.ErrorCode, null);
            return;
        }

        _services.Log.Info("The player erased his data on the community server.");
        // Only this Steam id's preferences are rewritten, with the install token emptied and
        // journal sharing turned off, then the whole settings object is saved.
        var settings = _getSettings();
        _saveSettings(settings.WithPreferences(steamId,
            settings.PreferencesOf(steamId) with { ProtectedInstallToken = string.Empty, ShareJournal = false }));
        IsEraseOpen = false;
        // Me is cleared and subscribers of ErasedOnServer are told, after the local state is
        // already consistent.
        Me = null;
        Message = "Tes données ont été effacées du serveur de la communauté. Ton Logbook reste sur ce PC.";
        ErasedOnServer?.Invoke();
    }

    /// <summary>
    /// Gives three version components, for example 1.4.2, or "0" when the assembly carries no
    /// version.
    /// </summary>
    static string Version => typeof(CommunityViewModel).Assembly.GetName().Version?.ToString(3) ?? "0";

    /// <summary>
    /// Account properties are raised first, then the company and staff groups, then every command's
    /// CanExecute is re-evaluated.
    /// </summary>
    void RaiseAll()
    {
        Raise(nameof(HasApi));
        Raise(nameof(IsConnected));
        Raise(nameof(NeedsSignIn));
        Raise(nameof(AccountStatusText));
        Raise(nameof(MyPublicId));
        RaiseCompany();
        RaiseStaff();
        CommandManager.InvalidateRequerySuggested();
    }

    void RaiseCompany()
    {
        Raise(nameof(HasCompany));
        Raise(nameof(IsCreator));
        Raise(nameof(CanCreateCompany));
        Raise(nameof(CanInvite));
        Raise(nameof(CompanyTitle));
        Raise(nameof(CompanySeats));
        Raise(nameof(CompanyKicker));
        Raise(nameof(CompanyPitch));
        Raise(nameof(CompanyNotice));
        Raise(nameof(HasReceived));
        Raise(nameof(HasPending));
        Raise(nameof(HasCandidates));
        RaiseRolesAndIdentity();
        RaiseManagement();
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Fills the existing collection in place so bindings stay attached to the same instance; an
    /// empty sequence just leaves it cleared.
    /// </summary>
    static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items)
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// An unknown badge kind falls back to the "manager" icon, as Base does for the card badges.
    /// </summary>
    internal static string BadgeIconOf(string kind) => BadgeIcons.GetValueOrDefault(kind, BadgeIcons["manager"]);

    public event Action? CompanyPageRequested;

    public bool IsDriverOpen
    {
        get => _isDriverOpen;
        private set => Set(ref _isDriverOpen, value);
    }

    public DriverCardView? DriverView
    {
        get => _driverView;
        private set
        {
            // Set reports a change only when the value differs, and only then is the computed
            // HasDriverView announced.
            if (Set(ref _driverView, value))
            {
                Raise(nameof(HasDriverView));
            }
        }
    }

    public bool HasDriverView => DriverView is not null;

    public FicheView? Fiche
    {
        get => _fiche;
        private set
        {
            if (Set(ref _fiche, value))
            {
                Raise(nameof(HasFiche));
            }
        }
    }

    public bool HasFiche => _fiche is not null;

    public string? FicheNotice
    {
        get => _ficheNotice;
        private set => Set(ref _ficheNotice, value);
    }

    public string? DriverNotice { get => _driverNotice; private set => Set(ref _driverNotice, value); }

    public ICommand OpenDriverCommand { get; private set; } = null!;

    public ICommand CloseDriverCommand { get; private set; } = null!;

    public ICommand ShowDriverCompanyCommand { get; private set; } = null!;

    void CreateDriverCommands()
    {
        // A null or empty id is ignored; the open task is started without being awaited.
        OpenDriverCommand = new RelayCommand<string>(publicId =>
        {
            if (!string.IsNullOrEmpty(publicId))
            {
                _ = OpenDriverAsync(publicId);
            }
        });

        CloseDriverCommand = new RelayCommand(() =>
        {
            IsDriverOpen = false;
            // Passing nulls clears the staff section, and the record load it starts returns at
            // once because no driver id is set.
            ResetDriverStaff(null, null);
        });

        ShowDriverCompanyCommand = new RelayCommand(() =>
        {
            var view = DriverView;
            var company = view?.CompanyOf;
            // The company button does something only when a card is shown and that card names a
            // company.
            if (view is not null && company is not null)
            {
                ShowCompanyOf(view.Name, company);
            }
        });

        CloseCompanyFocusCommand = new RelayCommand(ClearCompanyFocus);
    }

    /// <summary>Un message à la place du dossier du pilote.</summary>
    public void ShowDriverNotice(string notice)
    {
        // The counter is bumped, the card and fiche are dropped, and the same notice fills both
        // notice fields before the panel opens.
        _driverAsk++;
        DriverView = null;
        Fiche = null;
        ResetDriverStaff(null, null);
        DriverNotice = notice;
        FicheNotice = notice;
        IsDriverOpen = true;
    }

    /// <summary>Ouvre le dossier d'un pilote resté en attente, si le serveur est là.</summary>
    void OpenPendingDriver()
    {
        // Without a client the pending id is kept for later; it is cleared before opening so the
        // same driver opens only once.
        if (_client is null || _pendingDriver is not { } publicId)
        {
            return;
        }

        _pendingDriver = null;
        _ = OpenDriverAsync(publicId);
    }

    // ---------------------------------------------------------------- la carte (pur, testable sans serveur)

    /// <summary>Ce que la fiche de carte montre d'un pilote.</summary>
    public static DriverCardView ToView(DriverCard card)
    {
        // The standing text, marks and period places are filled only when the card has a standing;
        // Places turns a missing week or month into an empty list.
        var view = Base(card) with
        {
            Standing = card.Standing is { } standing ? Messages.CardStandingLine(standing) : null,
            StandingEn = card.Standing is { } en ? Messages.CardStandingLineEn(en) : null,
            Marks = card.Standing is { } mark ? Messages.CardMarks(mark) : null,
            WeekPlaces = Places(card.Standing?.Week),
            MonthPlaces = Places(card.Standing?.Month)
        };
        // Best deliveries default to none, and IsMinimal is true only when Minimal is exactly
        // true, so a missing value counts as false.
        return view with
        {
            Best = [.. (card.BestDeliveries ?? [])
                .Select(trip => new StatRow(LongestHaulIcon, Messages.FormatKm(trip.DistanceKm), Messages.CardBestDeliveryLine(trip)))],
            IsMinimal = card.Minimal == true
        };
    }

    /// <summary>Le classement d'une période, dans l'ordre des rangs.</summary>
    static List<RankChip> Places(IReadOnlyList<PeriodRank>? places) =>
        [.. (places ?? []).OrderBy(place => place.Rank).Select(place => new RankChip(Messages.CardPlace(place), Messages.PeriodBoardName(place.Board)))];

    /// <summary>
    /// Builds the common part of the view; collections missing on the card (ranks, recent weeks,
    /// truck, habits) become empty lists.
    /// </summary>
    static DriverCardView Base(DriverCard card)
    {
        string name = card.DisplayName;
        string since = card.MemberSince is { } at ? Messages.DriverMemberSince(at) : string.Empty;
        string? company = card.Company is { } c ? Messages.DriverCompanyLine(c) : null;
        string? companySince = card.Company is { } c2 ? Messages.DriverCompanySince(c2) : null;
        string points = Messages.DriverPermitPoints(card.Permit);
        string state = Messages.DriverPermitState(card.Permit);
        bool suspended = card.Permit.Suspended;
        // The permit bar is Points over MaxPoints, clamped to 0..1, so 9 of 12 gives 0.75, 15 of
        // 12 gives 1, and a MaxPoints of 0 gives 0.
        double fill = card.Permit.MaxPoints > 0
            ? Math.Clamp((double)card.Permit.Points / card.Permit.MaxPoints, 0, 1)
            : 0;
        string week = Messages.DriverPermitWeek(card.Permit);
        string weekDeliveries = Messages.DriverDeliveries(card.Week.Deliveries);
        string weekKm = Messages.FormatKm(card.Week.DistanceKm);
        string weekRevenue = Messages.FormatMoney(card.Week.Revenue);
        string totalDeliveries = Messages.DriverDeliveries(card.AllTime.Deliveries);
        string totalKm = Messages.FormatKm(card.AllTime.DistanceKm);
        string totalRevenue = Messages.FormatMoney(card.AllTime.Revenue);
        var ranks = new List<RankChip>();
        // Rank chips are sorted by ascending rank, so place 1 comes first.
        ranks.AddRange(from rank in card.Ranks ?? [] orderby rank.Rank select new RankChip(Messages.DriverRank(rank.Rank), Messages.DriverRankBoard(rank.Board)));
        IReadOnlyList<RankChip> ranking = [.. ranks];
        var trend = Trend(card.RecentWeeks ?? []);
        IReadOnlyList<StatRow> truck = card.Truck is { } t2
            ? [.. from line in Messages.DriverTruckLines(t2) select new StatRow(TruckIcon, line.Value, line.Label)]
            : [];
        var road = card.Habits is { } h ? Road(h) : [];
        var badges = new List<BadgeRow>();
        // Badge icons use the same "manager" fallback as BadgeIconOf, and the detail text also
        // receives the card's company.
        badges.AddRange(from badge in card.Badges select new BadgeRow(BadgeIcons.GetValueOrDefault(badge.Kind, BadgeIcons["manager"]), Messages.DriverBadgeTitle(badge), Messages.DriverBadgeDetail(badge, card.Company)));
        IReadOnlyList<BadgeRow> sash = [.. badges];
        return new DriverCardView(name, since, company, companySince, points, state,
            suspended, fill, week, weekDeliveries, weekKm, weekRevenue, totalDeliveries, totalKm, totalRevenue, ranking, trend, truck, road, sash, card.Company, Messages.DriverPermitShown(card.Permit));
    }

    /// <summary>La barre passe d'un bas prudent à un haut assuré ; la dernière semaine est marquée.</summary>
    static List<TrendBar> Trend(IReadOnlyList<DriverWeek> weeks)
    {
        // The tallest bar belongs to the week with the most kilometres; with no weeks the maximum
        // is 0.
        double best = weeks.Count == 0 ? 0 : weeks.Max(week => week.DistanceKm);
        return [.. weeks.Select((week, index) => new TrendBar(
            Messages.DriverWeekLabel(week.Week, index == weeks.Count - 1), Messages.FormatKm(week.DistanceKm),
            Messages.DriverDeliveries(week.Deliveries),
            best > 0 ? TrendBarMinHeight + (TrendBarMaxHeight - TrendBarMinHeight) * week.DistanceKm / best : TrendBarMinHeight,
            index == weeks.Count - 1))];
    }

    /// <summary>
    /// The four average rows always appear; longest haul, favourite cargo, route and destination
    /// follow in that order, each only when present.
    /// </summary>
    static List<StatRow> Road(DriverHabits habits)
    {
        var rows = new List<StatRow>
        {
            new(AverageKmIcon, Messages.FormatKm(habits.AverageKm), "en moyenne par livraison"),
            new(OnTimeIcon, Messages.FormatPercent(habits.OnTimeRate), "livrées à l'heure"),
            new(DamageIcon, Messages.FormatPercentPrecise(habits.AverageDamage), "de dommages au chargement, en moyenne"),
            new(TonnesIcon, Messages.FormatTonnes(habits.TonnesHauled), Messages.DriverTonnes(habits.HeaviestTonnes))
        };
        if (habits.LongestHaul is { } haul)
        {
            rows.Add(new(LongestHaulIcon, Messages.FormatKm(haul.DistanceKm), Messages.DriverLongestHaul(haul)));
        }
        if (habits.FavouriteCargo is { } cargo)
        {
            rows.Add(new(CargoIcon, cargo.Name, Messages.DriverFavouriteCargo(cargo, habits.CargoTypes)));
        }
        if (habits.FavouriteRoute is { } route)
        {
            rows.Add(new(RouteIcon, route.Name, Messages.DriverFavouriteRoute(route)));
        }
        if (habits.FavouriteDestination is { } destination)
        {
            rows.Add(new(DestinationIcon, destination.Name, Messages.DriverFavouriteDestination(destination)));
        }
        return rows;
    }
}
