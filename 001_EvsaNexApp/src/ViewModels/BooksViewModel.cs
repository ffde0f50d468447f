namespace EvsaNex.App.ViewModels;

using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Saves;

/// <summary>
/// What the books page shows for the chosen period (week, month or all): the statement, the
/// expense breakdown, the revenue and charges history, the trips, the balance sheet, the cash
/// flow, the loans and the hired drivers. Everything comes out of the journal the launcher keeps
/// and, where enabled, out of the profile's save. Nothing is invented: a figure that was not read
/// stays unavailable.
/// </summary>
public sealed class BooksViewModel : ObservableObject
{
    /// <summary>Chart series of the revenue bars.</summary>
    public const int RevenueSeries = 1;

    /// <summary>Chart series of the charges bars.</summary>
    public const int ChargesSeries = 2;

    /// <summary>
    /// The most recent trips shown in the register table; the complete records are kept in the
    /// journal.
    /// </summary>
    private const int RegisterRows = 120;

    /// <summary>Money moves shown in the moves table.</summary>
    private const int MovesShown = 80;

    /// <summary>Daily balance points kept for the balance trend.</summary>
    private const int BalancePointsShown = 60;

    /// <summary>Trucks listed in the trucks panel: the newest first.</summary>
    private const int TrucksShown = 6;

    /// <summary>The colour series of an expense kind in the expense chart.</summary>
    public static int SeriesOf(ExpenseKind kind) => kind switch
    {
        ExpenseKind.Tolls => 1,
        ExpenseKind.Crossings => 2,
        ExpenseKind.Fines => 3,
        ExpenseKind.Penalties => 4,
        _ => 5,
    };

    // The books every refill reads.
    private Logbook? _logbook;
    private string? _profile;
    private DateTimeOffset _now;
    private Func<string, string> _offenceLabel = type => type;
    private StatTile? _netTile;

    public BooksViewModel()
    {
        SelectPeriodCommand = new RelayCommand<PeriodChoice>(choice =>
        {
            // Picking the period already shown does nothing: no refill and no PeriodChanged event.
            if (choice.Period == Period)
                return;
            // The snapshot is taken before Period changes, so Announce also reports Period, IsWeek
            // and every figure the new period moves.
            object?[] before = Read();
            Period = choice.Period;
            Refill(before);
            PeriodChanged?.Invoke();
        });
        Periods = PeriodChoices();
    }

    /// <summary>Raised when the user picks another period.</summary>
    public event Action? PeriodChanged;

    /// <summary>The statement period the figures below are read for.</summary>
    public LedgerPeriod Period { get; private set; }

    public string PeriodTitle { get; private set; } = string.Empty;
    public IReadOnlyList<PeriodChoice> Periods { get; private set; } = [];

    /// <summary>Picks a statement period; refreshes the figures.</summary>
    public ICommand SelectPeriodCommand { get; }

    /// <summary>Since when the settled history runs, shown for the whole period.</summary>
    public string? SinceNote { get; private set; }

    /// <summary>Whether anything was booked in the period.</summary>
    public bool HasBooks { get; private set; }

    /// <summary>Whether some settled day carries a balance read off the save.</summary>
    public bool HasBankReadings { get; private set; }

    public IReadOnlyList<StatTile> Tiles { get; private set; } = [];
    public IReadOnlyList<StatementLine> Statement { get; private set; } = [];
    public IReadOnlyList<ChartSlice> ExpenseSlices { get; private set; } = [];
    public IReadOnlyList<LegendItem> ExpenseLegend { get; private set; } = [];
    public string ExpenseTotal { get; private set; } = "—";
    public IReadOnlyList<ChartGroup> History { get; private set; } = [];
    public IReadOnlyList<LegendItem> HistoryLegend { get; private set; } = [];
    /// <summary>The revenue and charges trend follows the chosen period; its title says so.</summary>
    public string HistoryTitle { get; private set; } = string.Empty;
    public IReadOnlyList<ShareBar> Fines { get; private set; } = [];
    public string FuelLine { get; private set; } = string.Empty;
    public string FuelNote { get; private set; } = string.Empty;
    public IReadOnlyList<StatTile> CommunityTiles { get; private set; } = [];
    public IReadOnlyList<StatTile> TripTiles { get; private set; } = [];
    public IReadOnlyList<ShareBar> ByCargo { get; private set; } = [];
    public IReadOnlyList<ShareBar> ByMarket { get; private set; } = [];
    public IReadOnlyList<RegisterRow> Register { get; private set; } = [];
    public string TripsTitle { get; private set; } = string.Empty;
    public IReadOnlyList<ShareBar> ByTrailer { get; private set; } = [];
    public string TrailerNote { get; private set; } = string.Empty;
    public IReadOnlyList<StatementLine> Balance { get; private set; } = [];
    public IReadOnlyList<StatementLine> Cash { get; private set; } = [];
    public IReadOnlyList<ChartPoint> BalancePoints { get; private set; } = [];
    /// <summary>The balance sheet's title, dated by the last bank reading.</summary>
    public string BalanceTitle { get; private set; } = string.Empty;
    public IReadOnlyList<MoveRow> Moves { get; private set; } = [];
    public IReadOnlyList<StatementLine> LoanLines { get; private set; } = [];
    public IReadOnlyList<ChartPoint> LoanPoints { get; private set; } = [];
    public IReadOnlyList<ShareBar> Drivers { get; private set; } = [];
    /// <summary>What the hired drivers left to the company, out of what they brought in.</summary>
    public string DriversTotal { get; private set; } = string.Empty;

    /// <summary>
    /// The hired-driver overview, the roster and one file per hired driver, read in the profile's
    /// driver registers.
    /// </summary>
    public IReadOnlyList<HomeFigure> DriverCards { get; private set; } = [];
    public IReadOnlyList<DriverRosterRow> DriverRoster { get; private set; } = [];
    public IReadOnlyList<HiredDriverFile> HiredFiles { get; private set; } = [];

    /// <summary>The sum of the period's fines.</summary>
    public string FinesTotal { get; private set; } = Messages.FormatMoney(0L);

    /// <summary>The other income of the period, or why it is missing.</summary>
    public string OtherIncomeLine { get; private set; } = string.Empty;

    /// <summary>The cash, net result, loans and net treasury figures.</summary>
    public IReadOnlyList<HomeFigure> HomeCards { get; private set; } = [];

    /// <summary>The small counts of trucks, trailers and garages.</summary>
    public IReadOnlyList<StatTile> FleetCounts { get; private set; } = [];

    /// <summary>The statement's headline figures in the shape of the larger cards.</summary>
    public IReadOnlyList<HomeFigure> TreasuryCards { get; private set; } = [];

    /// <summary>The period's performance figures, in the shape of the larger cards.</summary>
    public IReadOnlyList<HomeFigure> TripCards { get; private set; } = [];

    /// <summary>The fleet tiles, with the trucks, trailers and garages the save owns.</summary>
    public IReadOnlyList<HomeFigure> FleetCards { get; private set; } = [];

    /// <summary>The loan figures (loans left, payment per day, net treasury), under the cards.</summary>
    public IReadOnlyList<HomeFigure> LoanFigures { get; private set; } = [];

    /// <summary>The loan cards.</summary>
    public IReadOnlyList<LoanCard> LoanCards { get; private set; } = [];

    /// <summary>The marks on the loan chart: today and the day each loan ends.</summary>
    public IReadOnlyList<LoanMark> LoanMarks { get; private set; } = [];

    /// <summary>When the loans were read off the save.</summary>
    public string LoansRead { get; private set; } = string.Empty;

    /// <summary>The span of days the loan chart covers.</summary>
    public string LoansSpan { get; private set; } = string.Empty;

    /// <summary>The trucks this driver has taken over, newest first.</summary>
    public IReadOnlyList<TruckDrivenRow> TrucksDriven { get; private set; } = [];

    public string EmptyText => "Rien d'inscrit pour cette période. Chaque livraison, amende, péage ou traversier que le jeu annonce s'inscrit tout seul.";

    public bool HasExpenses => ExpenseSlices.Count > 0;

    public bool HasFines => Fines.Count > 0;

    public string StatementNote => "Ce que le lanceur voit : les livraisons, amendes, péages, traversiers et pénalités viennent du jeu en direct. Les « autres » revenus et charges sont les écarts du solde lu dans ta sauvegarde (seulement si les sauvegardes lisibles sont activées).";

    public string NoBankReading => "Sans sauvegarde lisible, le carburant est estimé et les réparations, les achats, les salaires et les prêts manquent aux charges. Active « Compte en banque réel » dans la ronde de sécurité pour les voir en un seul montant, avec ton bilan, tes prêts et tes chauffeurs.";

    public bool IsWeek => Period == LedgerPeriod.Week;

    /// <summary>Explains the community-only measures, which never touch the game's money.</summary>
    public string CommunityNote => "Les amendes et la prime « communauté » sont des règles du dorlavan : elles comptent au classement, elles ne touchent jamais l'argent de ton jeu.";

    /// <summary>Whether any trip was registered in the period.</summary>
    public bool HasTrips => Register.Count > 0;

    /// <summary>Explains where the register's old entries go.</summary>
    public string TripsKeptNote => "Le registre garde tes 500 derniers voyages; les comptes, eux, gardent tout.";

    /// <summary>Explains the per-hour economics.</summary>
    public string PerHourNote => "Par heure : heures réelles au volant pendant le contrat (pauses et jeu fermé exclus).";

    public bool HasTrailerNote => TrailerNote.Length > 0;

    /// <summary>Whether the balance sheet has a trend too (a single day has none).</summary>
    public bool HasBalancePoints => BalancePoints.Count > 1;

    public string NoMoves => "Rien sur cette période. Chaque livraison, amende ou péage que le jeu annonce s'inscrira ici.";

    /// <summary>Explains what the balance sheet shows, and what the game does not give: the
    /// value of each truck, trailer and garage.</summary>
    public string BalanceSheetNote => "Lu dans ta sauvegarde, seulement si « Compte en banque réel » est activé : le solde, les prêts et les chauffeurs engagés. Le jeu n'écrit nulle part la valeur de tes camions, de tes remorques ni de tes garages (ni dans ta sauvegarde, ni dans ce qu'il envoie au Logbook) : le bilan ne la devine pas.";

    public string LoansUnavailable => Messages.LoansUnavailable;

    public string DriversUnavailable => Messages.DriversUnavailable;

    /// <summary>The game has no subcontractors, only hired drivers.</summary>
    public string SubcontractorsNote => "Sous-traitants : le jeu n'en a pas. Les camionneurs de ta compagnie du dorlavan, eux, ont leur semaine à l'onglet COMPAGNIE.";

    /// <summary>Whether the company's books were read at all (they follow the save-readings setting).</summary>
    public bool HasCompany { get; private set; }

    public bool HasLoanPoints => LoanPoints.Count > 1;

    public string LoansNote => "Lu dans ta sauvegarde : ce qui reste, le montant emprunté, le taux et la durée. Le versement par jour est calculé (le jeu rembourse chaque jour à midi, intérêts compris) ; la courbe montre ce qui restera à payer jour après jour si tu ne rembourses pas plus tôt.";
    public string LoansEmpty => "Aucun prêt en cours : ta compagnie ne doit rien à la banque.";
    public bool HasNoLoans => HasCompany && LoanLines.Count == 0;

    /// <summary>Explains the per-driver economics.</summary>
    public string DriversNote => "Lu dans ta sauvegarde, dans le registre que le jeu tient pour chaque chauffeur (ses derniers jours seulement) : ce que ses livraisons rapportent, moins son salaire, l'entretien et le carburant de son camion. Le montant affiché est ce qu'il laisse à ta compagnie.";
    public string DriversEmpty => "Aucun chauffeur engagé dans ta compagnie.";
    public bool HasNoDrivers => HasCompany && Drivers.Count == 0;

    /// <summary>Whether the trucks, trailers and garages counts were read.</summary>
    public bool HasFleetCounts => FleetCounts.Count > 0;

    public bool HasLoans => LoanCards.Count > 0;

    /// <summary>Whether any truck the driver owned has been recorded yet.</summary>
    public bool HasTrucksDriven => TrucksDriven.Count > 0;

    /// <summary>The properties a refill compares and announces.</summary>
    private static readonly PropertyInfo[] Shown = typeof(BooksViewModel)
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(property => property.GetIndexParameters().Length == 0
            && property.PropertyType != typeof(ICommand))
        .ToArray();

    /// <summary>
    /// Redraws every period figure off the books, on the clock the game last wrote.
    /// </summary>
    public void Fill(Logbook logbook, string profile, DateTimeOffset now, Func<string, string> offenceLabel)
    {
        // The snapshot must come before any field changes; Announce compares it index by index
        // against Shown, so a later snapshot would hide the changes.
        object?[] before = Read();
        _logbook = logbook;
        _profile = profile;
        _now = now;
        _offenceLabel = offenceLabel;
        Refill(before);
    }

    /// <summary>Every figure shown, as a snapshot a refill compares name for name.</summary>
    private object?[] Read() => Shown
            .Select(property => property.GetValue(this))
            .ToArray();

    /// <summary>
    /// Raises <see cref="INotifyPropertyChanged.PropertyChanged"/> for each shown property whose
    /// value moved since <paramref name="before"/> was taken.
    /// </summary>
    private void Announce(object?[] before)
    {
        // Equals relies on Same handing back the very list already shown when nothing moved, so an
        // unchanged collection compares equal and raises nothing.
        for (int index = 0; index < Shown.Length; index++)
        {
            if (!Equals(before[index], Shown[index].GetValue(this)))
                Raise(Shown[index].Name);
        }
    }

    private void Refill(object?[] before)
    {
        Logbook? logbook = _logbook;
        // Before the first Fill there are no books. The refill stops here and announces nothing,
        // even when the period was changed.
        if (logbook is null)
            return;

        JournalState state = logbook.State;
        WeekRules week = logbook.Rules.Week;
        LedgerRange range = Accounts.RangeOf(Period, _now, week);
        LedgerTotals totals = Accounts.Totals(state, _profile, range, week);

        // The choices are rebuilt after Period is set, so the marked choice follows the pick. Same
        // keeps the old list when the marking did not change.
        Periods = Same(Periods, PeriodChoices());
        PeriodTitle = Messages.PeriodTitle(range, week);
        // Since when the settled history runs, shown for the whole period.
        SinceNote = Period == LedgerPeriod.Career && state.LedgerSince is { } since
            ? Messages.LedgerSinceNote(since)
            : null;
        HasBooks = !totals.IsEmpty;
        // Whether some settled day of a visible profile carries its balance read off the save.
        HasBankReadings = (state.Ledger ?? []).Any(
            row => row.ClosingBalance.HasValue && Logbook.Shows(_profile, row.Profile));

        // The order matters. FillFinances sets Tiles and _netTile, which FillBalance and
        // FillTablet read. FillBalance sets HomeCards, whose items 2 and 3 FillCompany reuses.
        // FillTablet mirrors Tiles and TripTiles, so it must come last.
        FillFinances(state, totals, range, week, logbook);
        FillTrips(state, range);
        FillBalance(state, totals, range, week);
        FillCompany(logbook);
        FillTablet(state);

        Announce(before);
    }

    /// <summary>Keeps the collection already shown when the new one reads the same.</summary>
    /// <remarks>
    /// A refresh whose data did not actually move must not announce a property. Chart points
    /// and summary rows are records, whose equality is their values.
    /// </remarks>
    private static IReadOnlyList<T> Same<T>(IReadOnlyList<T> shown, IReadOnlyList<T> next)
        => shown.SequenceEqual(next) ? shown : next;

    /// <summary>One choice per period, the current one marked.</summary>
    private IReadOnlyList<PeriodChoice> PeriodChoices()
    {
        var periods = new List<PeriodChoice>();
        periods.AddRange(Enum.GetValues<LedgerPeriod>()
            .Select(period => new PeriodChoice(period, Messages.PeriodName(period), period == Period)));
        return periods;
    }

    /// <summary>
    /// What driving and the money out cost over the period: the statement, the expense shares,
    /// the revenue and charges history and the fines by offence.
    /// </summary>
    void FillFinances(JournalState state, LedgerTotals totals, LedgerRange range, WeekRules week, Logbook logbook)
    {
        // The fuel estimate books as a cost of the period only while the save readings are off.
        FuelRules fuel = logbook.Rules.Fuel;
        long fuelEstimate = Accounts.FuelEstimate(totals.RefuelLitres, fuel);
        // With save readings, the real fuel spend is already inside the balance gaps, so adding
        // the estimate would count it twice. Example: expenses 2 000 $ and an estimate of 500 $
        // give charges of 2 500 $ without readings, and 2 000 $ with them.
        long fuelInCosts = HasBankReadings ? 0L : fuelEstimate;
        long costs = totals.Expenses + fuelInCosts;
        // Net comes down by the same estimate, so the result line stays equal to income minus the
        // charges shown.
        long net = totals.Net - fuelInCosts;
        // This is a share of total income, rounded half away from zero: 1 250 out of 10 000 is
        // 12.5, shown as 13 %. With no income or negative income the column stays blank instead of
        // dividing by zero.
        string Share(long amount) => totals.Income <= 0
            ? string.Empty
            : Messages.FormatShareOf((int)Math.Round(amount * 100.0 / totals.Income, MidpointRounding.AwayFromZero));

        // The margin is null when there is no positive income, and FormatMargin shows that as
        // missing.
        double? margin = totals.Income <= 0 ? null : (double)net / totals.Income;
        Tiles = Same(Tiles,
        [
            new StatTile("REVENUS", Messages.FormatMoney(totals.Income),
                Messages.TripCount(totals.Deliveries)),
            new StatTile("CHARGES", Messages.FormatMoney(costs),
                HasBankReadings
                    ? "vues par le lanceur"
                    : fuelInCosts > 0
                        ? "carburant estimé, sans garage"
                        : "sans carburant ni garage"),
            new StatTile("RÉSULTAT NET", Messages.FormatSignedMoney(net),
                net < 0 ? "perte" : net > 0 ? "gain" : null),
            new StatTile("MARGE", Messages.FormatMargin(margin), "résultat sur revenus"),
            new StatTile("REVENU / KM",
                Messages.FormatPerKm(totals.RevenuePerKm), totals.DistanceKm > 0
                    ? Messages.FormatKm(totals.DistanceKm) + " livrés"
                    : null),
        ]);
        List<StatementLine> statement =
        [
            // A line's name says what it is; the explanation rides under it in small print.
            new StatementLine("PRODUITS", string.Empty, string.Empty, string.Empty,
                StatementTone.Heading),
            new StatementLine("Livraisons", Messages.TripCount(totals.Deliveries),
                Messages.FormatMoney(totals.Revenue), Share(totals.Revenue), StatementTone.Line),
            // Other money moves than the launcher's own, read off the save; no save reading, no figure.
            new StatementLine("Autres revenus",
                "chauffeurs engagés, ventes, prêt reçu : la hausse du solde que rien d'autre n'explique",
                HasBankReadings ? Messages.FormatMoney(totals.OtherIncome) : "non disponible",
                HasBankReadings ? Share(totals.OtherIncome) : string.Empty,
                HasBankReadings ? StatementTone.Line : StatementTone.Missing),
            new StatementLine("Total des produits", string.Empty,
                Messages.FormatMoney(totals.Income), totals.Income > 0 ? "100 %" : string.Empty,
                StatementTone.Total),
            new StatementLine("CHARGES", string.Empty, string.Empty, string.Empty,
                StatementTone.Heading),
        ];
        // Every expense kind gets a line, including those with zero in the period. Without save
        // readings the fuel line reads "non disponible", and any estimate gets its own line just
        // below.
        foreach (ExpenseKind kind in Enum.GetValues<ExpenseKind>())
        {
            bool missing = kind == ExpenseKind.Other && !HasBankReadings;
            statement.Add(new StatementLine(Messages.ExpenseName(kind), Messages.ExpenseNote(kind),
                missing ? "non disponible" : Messages.FormatCharge(totals.Expense(kind)),
                missing ? string.Empty : Share(totals.Expense(kind)),
                missing ? StatementTone.Missing : StatementTone.Line));
        }

        // The estimate line appears only when the estimate is booked, that is without save
        // readings and with litres refuelled.
        if (fuelInCosts > 0)
            statement.Add(new StatementLine("Carburant (estimé)", Messages.FuelEstimateLineNote(fuel),
                Messages.FormatCharge(fuelInCosts), Share(fuelInCosts), StatementTone.Line));
        statement.Add(new StatementLine("Total des charges", string.Empty,
            Messages.FormatCharge(costs), Share(costs), StatementTone.Total));
        statement.Add(new StatementLine("Résultat net",
            fuelInCosts > 0 ? "avec le carburant estimé" : string.Empty,
            Messages.FormatSignedMoney(net), Share(net), StatementTone.Net, net < 0));
        Statement = Same(Statement, statement);

        // This is kept so FillBalance can reuse the exact net-result tile in the home cards.
        _netTile = Tiles[2];
        // The estimate joins the expense shares under the key "Fuel". CategoryName and
        // SeriesOf(Share) depend on that key.
        IReadOnlyList<Share> expenses = Accounts.WithFuelEstimate(Accounts.Expenses(totals), fuelInCosts);
        ExpenseSlices = Same(ExpenseSlices, expenses
            .Select(share => new ChartSlice(CategoryName(share), share.Amount, SeriesOf(share),
                $"{CategoryName(share)} : {Messages.FormatMoney(share.Amount)} ({share.Percent} %)")).ToList());
        ExpenseLegend = Same(ExpenseLegend, expenses
            .Select(share => new LegendItem(SeriesOf(share), CategoryName(share),
                Messages.FormatMoney(share.Amount), Messages.FormatShareOf(share.Percent))).ToList());
        ExpenseTotal = Messages.FormatMoneyCompact(costs);

        // The "all" period has no bar of its own; its history is drawn in months. These counts
        // must match the ones in FillBalance, or the balance trend and the history will start on
        // different dates.
        LedgerPeriod historyPeriod = Period == LedgerPeriod.Week ? LedgerPeriod.Week : LedgerPeriod.Month;
        int historyCount = Period switch { LedgerPeriod.Week => 8, LedgerPeriod.Month => 6, _ => 12 };
        HistoryTitle = Period switch
        {
            LedgerPeriod.Week => "REVENUS ET CHARGES  ·  8 DERNIÈRES SEMAINES",
            LedgerPeriod.Month => "REVENUS ET CHARGES  ·  6 DERNIERS MOIS",
            _ => "REVENUS ET CHARGES  ·  12 DERNIERS MOIS",
        };
        History = Same(History,
            Accounts.History(state, _profile, historyPeriod, historyCount, _now, week)
                .Select(point =>
                {
                    // Each bar applies the same rule as the statement: the fuel estimate is added
                    // only without save readings.
                    long remaining = point.Totals.Expenses
                        + (HasBankReadings ? 0L : Accounts.FuelEstimate(point.Totals.RefuelLitres, fuel));
                    string tick = Messages.PeriodTick(point.Start, historyPeriod, week);
                    return new ChartGroup(tick,
                    [
                        new ChartBar(RevenueSeries, point.Totals.Income),
                        new ChartBar(ChargesSeries, remaining),
                    ], point.IsCurrent,
                        $"{Messages.PeriodTitle(new LedgerRange(historyPeriod, point.Start, null), week)} : "
                            + $"revenus {Messages.FormatMoney(point.Totals.Income)}, "
                            + $"charges {Messages.FormatMoney(remaining)}, "
                            + $"résultat {Messages.FormatSignedMoney(point.Totals.Income - remaining)}");
                })
                .ToList());
        HistoryLegend = Same(HistoryLegend,
        [
            new LegendItem(RevenueSeries, "Revenus", string.Empty, string.Empty),
            new LegendItem(ChargesSeries, "Charges", string.Empty, string.Empty),
        ]);

        IReadOnlyList<Share> byOffence = Accounts.FinesByOffence(state, _profile, range, week);
        // When there are no fines the divisor is 1, so the width calculation never divides by
        // zero.
        long top = byOffence.Count > 0 ? byOffence.Max(share => share.Amount) : 1;
        Fines = Same(Fines, byOffence
            .Select(share => new ShareBar(
                share.Key == string.Empty ? "Type inconnu (d'avant la 0.6.5)" : _offenceLabel(share.Key),
                Messages.FormatMoney(share.Amount),
                Messages.FineCount(share.Count),
                (double)share.Amount / top,
                Messages.FormatShareOf(share.Percent)))
            .ToList());
        FinesTotal = Messages.FormatMoney(byOffence.Sum(share => share.Amount));

        FuelLine = Messages.FuelLine(totals.RefuelLitres, fuelEstimate, HasBankReadings);
        FuelNote = Messages.FuelEstimateNote(fuel);

        // Community-only measures: fines counted in the weekly tally and the clean-week bonus.
        // They never enter the game's money.
        WeekSummary thisWeek = logbook.Week(_now, _profile);
        CommunityTiles = Same(CommunityTiles,
        [
            new StatTile("AMENDES DU DORLAVAN", Messages.FormatMoney(thisWeek.CommunityFines),
                thisWeek.PointsLost > 0 ? $"{thisWeek.PointsLost} point(s) perdu(s)" : "aucun point perdu"),
            new StatTile("PRIME SANS FAUTE", thisWeek.Bonus > 0 ? Messages.FormatMoney(thisWeek.Bonus) : "—",
                thisWeek.Bonus > 0 ? "semaine propre"
                    : thisWeek.Deliveries == 0
                        ? "livre pour y avoir droit"
                        : "perdue cette semaine"),
        ]);
    }

    /// <summary>
    /// The driver's own work over the period: the performance figures, the three breakdowns of
    /// what he hauls and the register of his trips.
    /// </summary>
    void FillTrips(JournalState state, LedgerRange range)
    {
        var delivered = Accounts.Delivered(state, _profile, range).ToList();
        TripEconomics economics = Accounts.Economics(delivered);
        // Every outcome other than delivered counts here, limited to the visible profile and the
        // period.
        int unpaid = state.Trips.Count(trip => trip.Outcome != TripOutcome.Delivered
            && Logbook.Shows(_profile, trip.Profile) && range.Contains(trip.At));

        TripsTitle = $"{Messages.TripCount(economics.Trips)}  ·  {Messages.FormatKm(economics.DistanceKm)}";
        TripTiles = Same(TripTiles,
        [
            new StatTile("REVENU / KM", Messages.FormatPerKm(economics.PerKm),
                "livraisons de la période"),
            new StatTile("REVENU / HEURE", Messages.FormatPerHour(economics.PerHour),
                economics.WheelHours > 0
                    ? Messages.FormatRealDuration(economics.WheelHours * 3600) + " au volant (réelles)"
                    : "au volant, temps réel"),
            new StatTile("REVENU MOYEN", economics.Average is { } average
                ? Messages.FormatMoney(average) : "—", "par voyage livré"),
            new StatTile("REVENU / T·KM", Messages.FormatPerTonneKm(economics.PerTonneKm),
                economics.TonneKm > 0
                    ? economics.TonneKm.ToString("N0", CultureInfo.GetCultureInfo("fr-CA")) + " t·km"
                    : null),
            new StatTile("ANNULÉS OU ABANDONNÉS", unpaid.ToString(CultureInfo.InvariantCulture),
                unpaid == 0 ? "aucun" : "contrats non livrés"),
        ]);
        ByCargo = Same(ByCargo,
            Bars(Accounts.EarningsBy(delivered, trip => trip.Cargo.Length > 0 ? trip.Cargo : "—", 6),
                "Autres cargaisons", key => key));
        ByMarket = Same(ByMarket,
            Bars(Accounts.EarningsBy(delivered, trip => trip.Market, 6), "Autres types", Messages.MarketName));
        // Trips with no trailer body are left out of the trailer bars only. TrailerNote reports
        // how many of the delivered trips were kept.
        var trailered = delivered.Where(trip => trip.TrailerBody.Length > 0).ToList();
        ByTrailer = Same(ByTrailer,
            Bars(Accounts.EarningsBy(trailered, trip => trip.TrailerBody, 6),
                "Autres remorques", Messages.TrailerName));
        TrailerNote = Messages.TrailerTypeNote(trailered.Count, delivered.Count);

        // Reverse then Take keeps the last RegisterRows trips in stored order, listed last first.
        // Unlike Moves, there is no sort by date here.
        Register = Same(Register, state.Trips
            .Where(trip => Logbook.Shows(_profile, trip.Profile) && range.Contains(trip.At))
            .Reverse()
            .Take(RegisterRows)
            .Select(trip =>
            {
                bool delivered = trip.Outcome == TripOutcome.Delivered;
                return new RegisterRow(
                    Messages.FormatDay(trip.At),
                    Messages.TripRoute(trip),
                    trip.Cargo.Length > 0
                        ? trip.Cargo + "  ·  " + Messages.FormatTonnes(trip.MassKg / 1000.0) : "—",
                    Messages.MarketName(trip.Market),
                    trip.DistanceKm > 0 ? Messages.FormatKm(trip.DistanceKm) : "—",
                    trip.Revenue != 0 ? Messages.FormatSignedMoney(trip.Revenue) : "—",
                    delivered ? Messages.FormatPerKm(trip.DistanceKm > 0 ? trip.Revenue / trip.DistanceKm : null) : "—",
                    delivered
                        ? Messages.FormatGameDuration(trip.GameMinutes) + " au jeu"
                            + "  ·  " + Messages.FormatRealDuration(trip.RealSeconds) + " réelles"
                        : string.Empty,
                    Messages.TripOutcomeText(trip),
                    delivered ? (trip.IsLate ? ChipTone.Warning : ChipTone.Good) : ChipTone.Bad,
                    // The game duration the duration column sorts on, "—" when there is none.
                    trip.GameMinutes > 0 ? Messages.FormatGameDuration(trip.GameMinutes) : "—");
            })
            .ToList());
    }

    /// <summary>
    /// Earning lines turned into bars, each as wide as its share of the largest.
    /// </summary>
    static IReadOnlyList<ShareBar> Bars(IReadOnlyList<EarningLine> lines, string others,
        Func<string, string> name)
    {
        // The divisor has a floor of 1, so lines whose revenue is all zero or negative do not
        // divide by zero. Widths are relative to the top earner.
        long top = lines.Count > 0 ? Math.Max(1, lines.Max(line => line.Economics.Revenue)) : 1;
        return lines.Select(line => new ShareBar(
            line.Key == string.Empty ? others : name(line.Key),
            Messages.FormatMoney(line.Economics.Revenue),
            $"{Messages.TripCount(line.Economics.Trips)}  ·  "
                + $"{Messages.FormatPerKm(line.Economics.PerKm)}  ·  "
                + $"{Messages.FormatPerHour(line.Economics.PerHour)}",
            (double)line.Economics.Revenue / top,
            Messages.FormatShareOf(line.Percent))).ToList();
    }

    /// <summary>
    /// The balance sheet, the headline figures, the fleet, the cash flow of the period, the
    /// balance trend and the money moves.
    /// </summary>
    void FillBalance(JournalState state, LedgerTotals totals, LedgerRange range, WeekRules week)
    {
        // Settled days only, with the balance read off the save.
        var settled = (state.Ledger ?? [])
            .Where(row => row.ClosingBalance.HasValue && Logbook.Shows(_profile, row.Profile))
            .ToList();
        // The cash figure always uses the whole history, so it is the latest known balance
        // whatever period is chosen.
        long? cash = Accounts.Cash(state, _profile, Accounts.RangeOf(LedgerPeriod.Career, _now, week), week).Closing;
        DateTimeOffset? readAt = _logbook?.State.Bank
            .Where(reading => Logbook.Shows(_profile, reading.Profile))
            .Select(reading => (DateTimeOffset?)reading.At)
            .Max();
        BalanceTitle = readAt is { } when
            ? "BILAN AU " + Messages.FormatDay(when).ToUpper(CultureInfo.GetCultureInfo("fr-CA"))
            : "BILAN";
        // A null snapshot means the company was not read. Every loan and net-treasury figure then
        // reads "non disponible" rather than zero.
        CompanySnapshot? company = _logbook?.CompanyOf(_profile);
        const string NetTreasuryNote =
            "l'avoir de ta compagnie, sans tes camions, remorques et garages (le jeu ne donne pas leur valeur)";
        const string LoansSaveNote = "lu dans ta sauvegarde quand « Compte en banque réel » est activé";
        Balance = Same(Balance,
        [
            new StatementLine("ACTIF", string.Empty, string.Empty, string.Empty, StatementTone.Heading),
            new StatementLine("Encaisse (solde du compte)", Messages.CashNote(readAt),
                cash is { } readCash ? Messages.FormatMoney(readCash) : "non disponible", string.Empty,
                cash is null ? StatementTone.Missing : StatementTone.Line),
            new StatementLine("PASSIF", string.Empty, string.Empty, string.Empty,
                StatementTone.Heading),
            company is null
                ? new StatementLine("Prêts à rembourser", LoansSaveNote,
                    "non disponible", string.Empty, StatementTone.Missing)
                : new StatementLine("Prêts à rembourser", Messages.Count(company.Loans.Count, "prêt en cours",
                        "prêts en cours"),
                    Messages.FormatCharge(company.LoansRemaining), string.Empty, StatementTone.Line),
            // The game stores no value for its trucks, trailers or garages, so no fleet line is shown.
            cash is { } cashValue && company is not null
                ? new StatementLine("Encaisse moins prêts", NetTreasuryNote,
                    Messages.FormatSignedMoney(cashValue - company.LoansRemaining), string.Empty,
                    StatementTone.Net, cashValue < company.LoansRemaining)
                : new StatementLine("Encaisse moins prêts", NetTreasuryNote,
                    "non disponible", string.Empty, StatementTone.Missing),
        ]);

        // The net treasury exists only when both the cash and the loans were read.
        long? netAmount = cash is { } cashReading && company is not null
            ? cashReading - company.LoansRemaining : (long?)null;
        // The fallback tile covers the case where FillFinances has not produced one.
        StatTile profit = _netTile ?? new StatTile("RÉSULTAT NET", "non disponible", null);
        HomeCards = Same(HomeCards,
        [
            new HomeFigure("ENCAISSE (SOLDE DU COMPTE)",
                cash is { } cashAmount ? Messages.FormatMoney(cashAmount) : "non disponible",
                Messages.CashNote(readAt),
                cash is null ? HomeTone.Missing : HomeTone.Plain),
            new HomeFigure("RÉSULTAT NET", profit.Value, profit.Detail ?? string.Empty,
                HasBooks ? (profit.Value.StartsWith('+') ? HomeTone.Good
                    : profit.Value.StartsWith('-') || profit.Value.StartsWith('−') ? HomeTone.Bad
                    : HomeTone.Plain) : HomeTone.Missing),
            new HomeFigure("PRÊTS À REMBOURSER",
                company is not null ? Messages.FormatMoney(company.LoansRemaining) : "non disponible",
                company is null ? LoansSaveNote
                    : Messages.Count(company.Loans.Count, "prêt en cours", "prêts en cours"),
                company is null ? HomeTone.Missing : HomeTone.Plain),
            new HomeFigure("ENCAISSE MOINS PRÊTS",
                netAmount is { } netValue ? Messages.FormatSignedMoney(netValue) : "non disponible",
                NetTreasuryNote,
                netAmount is { } netTone ? (netTone < 0 ? HomeTone.Bad : HomeTone.Good) : HomeTone.Missing),
        ]);

        // The counts appear only when the save gave both trucks and trailers; otherwise the whole
        // panel stays empty.
        FleetCounts = Same(FleetCounts, company is { Trucks: { } trucks, Trailers: { } trailers }
            ? [
                new StatTile("camions", trucks.ToString(), null),
                new StatTile("remorques", trailers.ToString(), null),
                new StatTile("garages", company.OwnedGarages.ToString(CultureInfo.InvariantCulture), null),
            ]
            : (IReadOnlyList<StatTile>)[]);
        FleetCards = Same(FleetCards, company is { Trucks: { } truckCount, Trailers: { } trailerCount }
            ? [
                new HomeFigure("CAMIONS", truckCount.ToString(), "dans ta compagnie", HomeTone.Plain),
                new HomeFigure("REMORQUES", trailerCount.ToString(), "dans ta compagnie", HomeTone.Plain),
                new HomeFigure("GARAGES", company.OwnedGarages.ToString(CultureInfo.InvariantCulture),
                    company.OwnedGarages == 0
                        ? "aucun garage à toi"
                        : string.Join("  ·  ", company.Garages
                            .Where(garage => garage.IsOwned)
                            .Select(garage => Messages.CityName(garage.City))),
                    HomeTone.Plain),
            ]
            : (IReadOnlyList<HomeFigure>)[]);

        // Cash flow of the period: the balance at its start, the deliveries, what the game
        // announced, the gap read off the save and the balance at its end.
        CashFlow flow = Accounts.Cash(state, _profile, range, week);
        string Money(long? amount) => amount is { } value ? Messages.FormatMoney(value) : "non disponible";
        // The "all" period starts at the career's beginning, so its opening balance is shown as a
        // dash and never marked missing.
        bool all = Period == LedgerPeriod.Career;
        Cash = Same(Cash,
        [
            new StatementLine("Solde au début", all ? "début de la carrière" : string.Empty,
                all ? "—" : Money(flow.Opening), string.Empty,
                flow.Opening is null && !all ? StatementTone.Missing : StatementTone.Line),
            new StatementLine("Encaissements (livraisons)", Messages.TripCount(totals.Deliveries),
                Messages.FormatSignedMoney(flow.Inflow), string.Empty, StatementTone.Line),
            new StatementLine("Décaissements annoncés par le jeu", "amendes, péages, traversiers, pénalités",
                Messages.FormatCharge(flow.Outflow), string.Empty, StatementTone.Line),
            new StatementLine("Écart lu dans la sauvegarde", "carburant, réparations, achats, chauffeurs, prêts",
                HasBankReadings
                    ? Messages.FormatSignedMoney(totals.OtherIncome - totals.OtherExpenses)
                    : "non disponible",
                string.Empty, HasBankReadings ? StatementTone.Line : StatementTone.Missing),
            new StatementLine("Solde à la fin", string.Empty, Money(flow.Closing), string.Empty,
                flow.Closing is null ? StatementTone.Missing : StatementTone.Total),
        ]);

        // The balance trend starts where the revenue and charges history starts.
        int historyCount = Period switch { LedgerPeriod.Week => 8, LedgerPeriod.Month => 6, _ => 12 };
        // This takes the first point of the same history the chart draws, so History must return
        // at least one point. The trend then runs from that start to the end of the chosen period.
        DateTimeOffset historyStart = Accounts.History(state, _profile,
            Period == LedgerPeriod.Week ? LedgerPeriod.Week : LedgerPeriod.Month,
            historyCount, _now, week)[0].Start;
        BalancePoints = Same(BalancePoints, BalanceSeries(settled,
            new LedgerRange(Period, historyStart, range.End), week));
        OtherIncomeLine = HasBankReadings ? Messages.OtherIncomeInPeriod(totals.OtherIncome) : NoBankReading;
        Moves = Same(Moves, state.Moves
            .Where(move => range.Contains(move.At) && Logbook.Shows(_profile, move.Profile))
            .OrderByDescending(move => move.At)
            .Take(MovesShown)
            .Select(move => new MoveRow(Messages.FormatDay(move.At), move.Label,
                Messages.FormatSignedMoney(move.Amount), move.Amount > 0))
            .ToList());
    }

    /// <summary>
    /// The company's loans and hired drivers as the save keeps them: the loan lines and cards,
    /// the day-by-day loan balance with its end marks, the loan figures and the drivers' bars.
    /// </summary>
    void FillCompany(Logbook logbook)
    {
        CompanySnapshot? company = logbook.CompanyOf(_profile);
        HasCompany = company is not null;
        IReadOnlyList<SaveLoan> loans = company?.Loans ?? [];

        // Each loan line and loan card carries the days left, worked out from the loan by
        // Accounts.DaysLeft.
        LoanLines = Same(LoanLines, loans.Select(loan => new StatementLine(
                Messages.LoanTitle(loan), Messages.LoanDetail(loan, Accounts.DaysLeft(loan, 2000)),
                Messages.FormatMoney(loan.Remaining), "reste", StatementTone.Line))
            .ToList());

        // What the loans leave to pay, day by day, if nothing is repaid early.
        IReadOnlyList<long> balances = Accounts.LoanBalances(loans, 400);
        // A single day is not a trend, so with fewer than two balances the chart, the marks and
        // the span all stay empty.
        LoanPoints = Same(LoanPoints, balances.Count < 2 ? (IReadOnlyList<ChartPoint>)[]
            : balances.Select((amount, day) =>
            {
                string tick = day == 0 ? "aujourd'hui" : $"jour {day}";
                string tip = day == 0
                    ? "Aujourd'hui : " + Messages.FormatMoney(amount) + " à rembourser"
                    : $"Dans {day} jour{(day > 1 ? "s" : string.Empty)} de jeu : {Messages.FormatMoney(amount)}";
                return new ChartPoint(tick, amount, tip);
            }).ToList());
        LoansRead = company is null ? string.Empty : Messages.LoansRead(company.At);
        LoanCards = Same(LoanCards, loans.Select(loan => new LoanCard(
                Messages.LoanTitle(loan).ToUpper(CultureInfo.GetCultureInfo("fr-CA")),
                Messages.FormatMoney(loan.Remaining),
                Accounts.RepaidFraction(loan),
                Messages.LoanRepaidLine(loan),
                Messages.LoanTermLine(loan),
                Messages.LoanPaymentLine(loan),
                Messages.LoanLeftLine(Accounts.DaysLeft(loan, 2000))))
            .ToList());
        LoansSpan = balances.Count < 2 ? string.Empty : $"aujourd'hui → jour {balances.Count - 1}";
        // One mark for today and one per day a loan finishes within the chart.
        IReadOnlyList<LoanEnd> ends = Accounts.LoanEnds(loans);
        LoanMarks = Same(LoanMarks, balances.Count < 2 ? (IReadOnlyList<LoanMark>)[] :
        [
            new LoanMark(0, Messages.LoanTodayMark(balances[0])),
            ..ends.Where(end => end.Day < balances.Count)
                .Select((end, index) => new LoanMark(end.Day,
                    Messages.LoanEndMark(end.Day, end.Original, index == ends.Count - 1))),
        ]);
        long? payments = Accounts.DailyPaymentsTotal(loans);
        // The loan figures: what is left, what the loans cost each day, and the net treasury.
        LoanFigures = Same(LoanFigures, company is not null && loans.Count > 0
            ? [
                HomeCards[2],
                new HomeFigure("VERSEMENTS",
                    payments is { } value ? Messages.FormatMoney(value) : "non disponible",
                    payments is null ? "versement inconnu pour un prêt" : "par jour de jeu (calculé)",
                    payments is null ? HomeTone.Missing : HomeTone.Plain),
                HomeCards[3],
            ]
            : []);

        // The drivers' net outcomes, bars as wide as each one's share of the largest; a driver
        // who cost more than he brought reads negative.
        var drivers = company?.Drivers ?? [];
        // The scale uses absolute values, so a large loss also shrinks the positive bars. The
        // floor of 1 avoids dividing by zero when every net is zero.
        long top = drivers.Count > 0 ? Math.Max(1, drivers.Max(driver => Math.Abs(driver.Net))) : 1;
        int[] percents = Accounts.Percentages(drivers.Select(driver => driver.Net).ToList());
        Drivers = Same(Drivers, drivers.Select((driver, index) => new ShareBar(
            Messages.DriverName(index + 1, driver),
            Messages.FormatSignedMoney(driver.Net),
            Messages.DriverDetail(driver),
            Math.Max(0d, (double)driver.Net / top),
            drivers.Sum(other => Math.Max(0L, other.Net)) <= 0
                ? string.Empty : Messages.FormatShareOf(percents[index]))).ToList());
        DriversTotal = drivers.Count == 0 ? string.Empty
            : $"Ensemble : {Messages.FormatSignedMoney(drivers.Sum(driver => driver.Net))} laissés à ta compagnie, "
                + $"sur {Messages.FormatMoney(drivers.Sum(driver => driver.Revenue))} rapportés.";
        FillDriverFiles(drivers, percents);
    }

    /// <summary>
    /// The hired drivers' overview and files: the counts, the per-driver roster and one file per
    /// driver, each with what his deliveries brought, his wage, his truck's upkeep and fuel, and
    /// what he leaves to the company.
    /// </summary>
    void FillDriverFiles(IReadOnlyList<SaveDriver> drivers, int[] percents)
    {
        long positive = drivers.Sum(driver => Math.Max(0L, driver.Net));
        long deliveries = drivers.Sum(driver => driver.Revenue);
        // A driver with no positive net shows no share, even when others do.
        string ShareOf(int index) => positive <= 0 || drivers[index].Net <= 0
            ? string.Empty
            : Messages.FormatShareOf(percents[index]);
        DriverCards = Same(DriverCards,
        [
            new HomeFigure("CHAUFFEURS", (1 + drivers.Count).ToString(CultureInfo.InvariantCulture),
                HasCompany
                    ? Messages.DriversCountDetail(drivers.Count)
                    : "toi seulement : les engagés viennent avec « Compte en banque réel »",
                HomeTone.Plain),
            HasCompany && drivers.Count > 0
                ? new HomeFigure("LAISSÉS À TA COMPAGNIE",
                    Messages.FormatSignedMoney(drivers.Sum(driver => driver.Net)),
                    "par les engagés, après salaires, entretien et carburant",
                    drivers.Sum(driver => driver.Net) > 0 ? HomeTone.Good
                        : drivers.Sum(driver => driver.Net) is < 0 ? HomeTone.Bad : HomeTone.Plain)
                : new HomeFigure("LAISSÉS À TA COMPAGNIE", "—",
                    "par les engagés, après salaires, entretien et carburant",
                    HomeTone.Missing),
            HasCompany && drivers.Count > 0
                ? new HomeFigure("RAPPORTÉS", Messages.FormatMoney(deliveries),
                    "par leurs livraisons",
                    HomeTone.Plain)
                : new HomeFigure("RAPPORTÉS", "—",
                    "par leurs livraisons",
                    HomeTone.Missing),
        ]);
        DriverRoster = Same(DriverRoster, drivers.Select((driver, index) => new DriverRosterRow(
            index, (index + 1).ToString(CultureInfo.InvariantCulture), Messages.DriverName(index + 1, driver),
            Messages.HiredDriverLine(driver),
            driver.Days == 0 ? "—" : Messages.FormatMoney(driver.Revenue),
            driver.Days == 0 ? "—" : Messages.FormatSignedMoney(-(driver.Wage + driver.Maintenance + driver.Fuel)),
            driver.Days == 0 ? "—" : Messages.FormatSignedMoney(driver.Net),
            ShareOf(index), driver.Days > 0)).ToList());
        // Widths are shares of the heaviest part involved (revenue, or wage plus upkeep and fuel),
        // with a floor of 1 $ so a driver without a completed day still reads.
        HiredFiles = Same(HiredFiles, drivers.Select((driver, index) =>
        {
            long upkeep = driver.Maintenance + driver.Fuel;
            // The scale is the larger of revenue (floored at 1 $) and wage plus upkeep, so all
            // three bars fit. Example: revenue 3 000 $, wage 1 000 $, upkeep 500 $ and net 1 500 $
            // give widths of 0.5, 0.33 and 0.17.
            long scale = Math.Max(Math.Max(1L, driver.Revenue), driver.Wage + upkeep);
            return new HiredDriverFile(index, (index + 1).ToString(CultureInfo.InvariantCulture),
                Messages.DriverName(index + 1, driver),
                Messages.HiredDriverWhereLine(driver),
                Messages.FormatSignedMoney(driver.Net),
                positive > 0 && driver.Net > 0 ? Messages.HiredDriverShare(percents[index]) : "",
                Math.Max(0L, driver.Net) / (double)scale,
                driver.Wage / (double)scale,
                upkeep / (double)scale,
                Messages.FormatMoney(driver.Revenue),
                Messages.FormatSignedMoney(-driver.Wage),
                Messages.FormatSignedMoney(-upkeep),
                Messages.HiredDriverTruckNote(driver),
                driver.Hometown.Length > 0 ? Messages.CityName(driver.Hometown) : "—",
                Messages.HiredDriverAt(driver),
                Messages.HiredDriverRegister(driver),
                driver.Days > 0);
        }).ToList());
    }

    /// <summary>
    /// The larger cards off the books: the statement's headline figures, the period's
    /// performance and the trucks the player drove.
    /// </summary>
    void FillTablet(JournalState state)
    {
        TreasuryCards = Same(TreasuryCards, Tiles
            .Select((tile, index) => new HomeFigure(tile.Label, tile.Value, tile.Detail ?? string.Empty,
                index == 2 ? ProfitTone(tile) : HomeTone.Plain))
            .ToList());
        TripCards = Same(TripCards, TripTiles
            .Select(tile => new HomeFigure(tile.Label, tile.Value, tile.Detail ?? string.Empty,
                tile.Value == "—" ? HomeTone.Missing : HomeTone.Plain))
            .ToList());

        // The trucks the player drove, newest first.
        var usage = DayPages.PagesOf(state, _profile).Trucks;
        // This takes the last entries in recorded order, newest first. Only the first row is
        // flagged.
        TrucksDriven = Same(TrucksDriven, usage.AsEnumerable().Reverse().Take(TrucksShown)
            .Select((change, index) => new TruckDrivenRow(change.Name,
                Messages.TruckSince(change.GameMinute), index == 0))
            .ToList());
    }

    /// <summary>
    /// The treasury's trend: for each settled day in the range, the sum of every profile's last
    /// reading so far, dated at the start of its day, keeping the most recent points.
    /// </summary>
    static IReadOnlyList<ChartPoint> BalanceSeries(IReadOnlyList<LedgerDay> rows, LedgerRange range,
        WeekRules week)
    {
        // Each profile's balance carries forward from its own last reading. A day therefore sums
        // every profile's latest known balance, including readings from before the range.
        var known = new Dictionary<string, long>(StringComparer.Ordinal);
        var points = new List<ChartPoint>();
        // Days are ordered by ordinal string comparison of their keys, and the carried balances
        // depend on that order.
        foreach (var group in rows.GroupBy(row => row.Day).OrderBy(group => group.Key, StringComparer.Ordinal))
        {
            foreach (LedgerDay row in group)
                known[row.Profile ?? string.Empty] = row.ClosingBalance!.Value;
            // Days before the range still update the known balances; only the point itself is
            // skipped.
            if (!range.Contains(group.Key, week))
                continue;
            DateTimeOffset start = Ledger.StartOf(group.Key, week);
            long balance = known.Values.Sum();
            points.Add(new ChartPoint(start.ToString("d MMM", CultureInfo.GetCultureInfo("fr-CA")), balance,
                $"{start.ToString("d MMMM", CultureInfo.GetCultureInfo("fr-CA"))} : "
                    + Messages.FormatMoney(balance)));
        }

        // Only the last BalancePointsShown points are kept, dropping the oldest.
        return points.Count <= BalancePointsShown ? points : points[^BalancePointsShown..];
    }

    /// <summary>
    /// The name of an expense share; the fuel estimate carries no expense kind of its own.
    /// </summary>
    static string CategoryName(Share share) => share.Key == "Fuel"
        ? "Carburant (estimé)"
        : Messages.ExpenseName(Enum.Parse<ExpenseKind>(share.Key));

    /// <summary>
    /// The series a share's slice and legend swatch carry: the fuel estimate joins the fuel series.
    /// </summary>
    static int SeriesOf(Share share)
        => share.Key == "Fuel" ? SeriesOf(ExpenseKind.Other) : SeriesOf(Enum.Parse<ExpenseKind>(share.Key));

    /// <summary>
    /// The profit tile's tone: green when the company gains, red when it loses, missing before
    /// anything was booked.
    /// </summary>
    HomeTone ProfitTone(StatTile tile)
    {
        // Before anything is booked, the tone is missing even if the value reads zero.
        if (!HasBooks)
            return HomeTone.Missing;
        if (tile.Value.StartsWith('+'))
            return HomeTone.Good;
        if (tile.Value.StartsWith('-') || tile.Value.StartsWith('−'))
            return HomeTone.Bad;
        return HomeTone.Plain;
    }
}
