using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Overlay;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// La journée du jeu : sa grille des statuts, ses remarques du
/// conducteur, ses tuiles, et la rangée des voyages.
///
/// Elle suit le même contrat que les autres pages du Logbook : le télémètre lui
/// prête un <see cref="Logbook"/> (<see cref="Fill"/>) ; le graphisme, les
/// couleurs et la disposition tout entiers tombent dans le XAML.
/// </summary>
public sealed class DayPageViewModel : ObservableObject
{
    /// <summary>Les minutes d'une journée du jeu.</summary>
    private const long MinutesInDay = 1440;

    /// <summary>Les jours d'une semaine.</summary>
    private const long DaysPerWeek = 7;

    /// <summary>Le chronologe prêté par le télémètre, ou <c>null</c> avant son premier envoi.</summary>
    private Logbook? _logbook;

    /// <summary>La journée affichée, en jours compte (0 = premier jour d'une carrière).</summary>
    private long _day;

    /// <summary>Le profil échantillonné (vide pour la carrière tout entière).</summary>
    private string? _profile;

    /// <summary>La journée calculée, gardée pour le texte de la page (son état vide, ses notes).</summary>
    private DayPage? _page;

    /// <summary>
    /// Faux quand l'utilisateur a parcouru un jour passé : un envoi du télémètre
    /// ne le ramène alors pas à aujourd'hui.
    /// </summary>
    private bool _isFollowingToday = true;

    public string Driver { get; private set; } = string.Empty;

    public string Carrier { get; private set; } = string.Empty;

    /// <summary>La grille des statuts de la journée.</summary>
    public ObservableCollection<DutyBand> Bands { get; } = [];

    /// <summary>Les remarques du conducteur, dans l'ordre du jeu.</summary>
    public ObservableCollection<RemarkRow> Remarks { get; } = [];

    /// <summary>Les tuiles de la journée (CONDUITE, REPOS…).</summary>
    public ObservableCollection<StatTile> Tiles { get; } = [];

    /// <summary>Les tuiles de détail (un chargement, une boîte sous la grille).</summary>
    public ObservableCollection<StatTile> MoreTiles { get; } = [];

    /// <summary>Les voyages de la journée, dans l'ordre du jeu.</summary>
    public ObservableCollection<TripCard> Trips { get; } = [];

    /// <summary>La semaine de la journée affichée, en sélecteur.</summary>
    public ObservableCollection<WeekDayCell> Week { get; } = [];

    /// <summary>Le trait de conduite de la semaine, sous le titre.</summary>
    public string WeekDrivingLine { get; private set; } = string.Empty;

    /// <summary>La journée d'avant.</summary>
    public ICommand PreviousDayCommand { get; }

    /// <summary>La journée d'après.</summary>
    public ICommand NextDayCommand { get; }

    /// <summary>La semaine d'avant.</summary>
    public ICommand PreviousWeekCommand { get; }

    /// <summary>La semaine d'après.</summary>
    public ICommand NextWeekCommand { get; }

    /// <summary>Aujourd'hui dans le jeu.</summary>
    public ICommand TodayCommand { get; }

    /// <summary>Choisir un jour.</summary>
    public ICommand SelectDayCommand { get; }

    public DayPageViewModel()
    {
        PreviousDayCommand = new RelayCommand(
            () => Select(_day - 1),
            () => _day > 0);

        NextDayCommand = new RelayCommand(
            () => Select(_day + 1),
            () => _day < Today);

        PreviousWeekCommand = new RelayCommand(
            () => Select(System.Math.Max(0, _day - DaysPerWeek)),
            () => _day > 0);

        NextWeekCommand = new RelayCommand(
            () => Select(System.Math.Min(Today, _day + DaysPerWeek)),
            () => _day < Today);

        TodayCommand = new RelayCommand(() => Select(Today), null);
        SelectDayCommand = new RelayCommand<long>(Select);
    }

    /// <summary>Le titre de la page : « Jour 12 ».</summary>
    public string DayTitle => Messages.DayTitle(_day);

    /// <summary>Sous le titre : les camions de la journée (« Scania R · Volvo FH 500 »).</summary>
    public string Truck => _page is { Trucks: { Count: > 0 } } day ? string.Join(" · ", day.Trucks) : "—";

    /// <summary>La distance parcourue ce jour-là, ou un tiret s'il n'y a pas de trace.</summary>
    public string Distance =>
        _page?.Figures is { DistanceKm: > 0 } figures ? Messages.FormatKm(figures.DistanceKm) : "—";

    /// <summary>« 2 livrées » : les compteurs du jour.</summary>
    public string Deliveries => _page is not null
        ? Messages.DayDeliveries(_page.Delivered, _page.Cancelled)
        : "—";

    /// <summary>Faux sur un jour passé : le bouton « Aujourd'hui dans le jeu » alors.</summary>
    public bool IsToday => _page?.IsToday ?? true;

    /// <summary>Faux s'il n'y a rien d'inscrit pour cette journée.</summary>
    public bool HasData => _page?.HasData ?? false;

    /// <summary>Le texte de l'état vide.</summary>
    public string EmptyText =>
        "Rien d'inscrit pour cette journée. Les journées où tu roules " +
        "avec le plugin s'écrivent toutes seules : la grille, les remarques et les voyages.";

    /// <summary>« Semaine du 7 au 13 ».</summary>
    public string WeekTitle => Messages.WeekTitle(DayPages.WeekStart(_day));

    /// <summary>
    /// Où tracer le trait du moment courant sur la grille, entre 0 (minuit) et
    /// 1 (la fin du jour) ; <c>-1</c> s'il n'y a rien d'inscrit pour aujourd'hui.
    /// </summary>
    public double NowFraction =>
        _page?.NowMinuteOfDay is { } minute ? minute / (double)MinutesInDay : -1;

    /// <summary>Le texte sous l'en-tête vide d'un tableau (« Aucune remarque… »).</summary>
    public string NoRemarksText =>
        "Aucune remarque ce jour-là : pas de chargement, d'amende, de plein ni de sommeil.";

    /// <summary>Le texte sous l'en-tête vide de la rangée des voyages.</summary>
    public string NoTripsText => "Aucun voyage ce jour-là.";

    /// <summary>La note sous la grille, pour les chiffres absents d'un Logbook ancien.</summary>
    public string OldFiguresNote =>
        "« — » : ce chiffre n'existait pas encore dans ton Logbook, " +
        "ou ton plugin est d'une version plus ancienne.";

    /// <summary>
    /// Without a logbook the current day counts as 0, so the navigation commands stay disabled (no
    /// day before 0, none after "today") until the first Fill.
    /// </summary>
    private long Today => _logbook is not null ? DayPages.Today(_logbook.State, _profile) : 0;

    /// <summary>Revient à aujourd'hui dans le jeu, comme un envoi du télémètre.</summary>
    public void GoToToday()
    {
        _isFollowingToday = true;
        Refill();
    }

    /// <summary>
    /// La page est montrée à nouveau : affiche le chronologe prêté, le
    /// conducteur, son employeur, et le profil choisi.
    /// </summary>
    public void Fill(Logbook logbook, string driver, string carrier, string? profile = null)
    {
        // Only a change of profile resets following; another Fill with the same profile keeps the
        // day the user browsed to, so telemetry refreshes don't drag them back.
        if (profile != _profile)
        {
            _profile = profile;
            _isFollowingToday = true;
        }

        _logbook = logbook;
        // An empty driver name shows a dash; the carrier is shown as given, even when empty.
        Driver = driver.Length > 0 ? driver : "—";
        Carrier = carrier;
        Refill();
    }

    /// <summary>Choisit un jour, borné au jour courant et à la première journée.</summary>
    private void Select(long day)
    {
        // The requested day is clamped to 0..Today, so week jumps and SelectDayCommand can never
        // land on a future or negative day. Selecting today again switches following back on, so
        // later telemetry updates move the page along with the game.
        _day = System.Math.Clamp(day, 0, Today);
        _isFollowingToday = _day == Today;
        Refill();
    }

    /// <summary>Recalcule la journée affichée d'après le chronologe prêté.</summary>
    private void Refill()
    {
        // Until the first Fill there is nothing to build; the page keeps its empty collections and
        // its default texts.
        if (_logbook is null)
        {
            return;
        }

        // While following, the day is re-read from the logbook every time, so a new game day shows
        // up on its own.
        if (_isFollowingToday)
        {
            _day = Today;
        }

        var day = DayPages.Build(_logbook, _day, _profile);
        _page = day;

        // Segment bounds are in minutes since midnight; dividing by 1440 gives the fraction of the
        // grid width the XAML needs, for example 360..720 gives 0.25..0.5.
        Replace(Bands, day.Duty.Select(segment =>
            new DutyBand(segment.Start / (double)MinutesInDay,
                         segment.End / (double)MinutesInDay,
                         segment.Status)));

        Replace(Remarks, day.Remarks.Select(remark =>
            new RemarkRow(Messages.FormatClock(remark.GameMinute),
                          Messages.RemarkChip(remark),
                          ToneOf(remark),
                          Messages.RemarkText(remark))));

        Replace(Tiles, EssentialTiles(day));
        Replace(MoreTiles, DetailTiles(day));
        Replace(Trips, TripCards(day));

        // ToList because the week is read twice: once for the driving line and once for the cells.
        var week = DayPages.Week(_logbook.State, _day, _profile).ToList();
        WeekDrivingLine = DrivingStrip.WeekDrivingLine(week);
        // A future day shows an empty value, and a past day with no record shows a dash, so the
        // two can be told apart.
        Replace(Week, week.Select(day => new WeekDayCell(
            day.Day,
            Messages.WeekDayShort(day.Day),
            $"Jour {day.Day}",
            day.IsFuture ? string.Empty : day.HasData ? Messages.FormatGameDuration(day.DrivingMinutes) : "—",
            day.HasData,
            day.IsToday,
            day.Day == _day,
            day.IsFuture)));

        // An empty property name raises change for every property at once, covering the computed
        // ones (DayTitle, Truck, NowFraction…) that depend on _page and _day.
        Raise(string.Empty);
    }

    /// <summary>La couleur d'une remarque : vert au profit du conducteur, rouge au malus.</summary>
    private static ChipTone ToneOf(DayRemark remark) => remark.Kind switch
    {
        RemarkKind.Delivered => ChipTone.Good,
        RemarkKind.Cancelled => ChipTone.Bad,
        RemarkKind.Fine => remark.Code == "crash" ? ChipTone.Bad : ChipTone.Warning,
        RemarkKind.Sleep => ChipTone.Sleep,
        RemarkKind.JobStarted or RemarkKind.Refuel or RemarkKind.Toll => ChipTone.Info,
        _ => ChipTone.None,
    };

    /// <summary>Les tuiles essentielles de la journée, dans l'ordre du Logbook en cabine.</summary>
    private static IEnumerable<StatTile> EssentialTiles(DayPage page)
    {
        var figures = page.Figures;

        yield return new StatTile(
            "CONDUITE",
            page.HasData ? Messages.FormatGameDuration(page.Totals.Driving) : "—",
            "heures du jeu");

        // La conduite restante suit la réglementation de la partie, comme sur la
        // tuile du tableau de bord.
        yield return page.Hours is { IsEnabled: true } hours
            ? new StatTile("CONDUITE RESTANTE",
                Messages.FormatGameDuration(hours.RemainingMinutes),
                hours.IsRealTime ? "temps réel, avant la pause" : "avant le repos obligatoire")
            : new StatTile("EN SERVICE",
                page.HasData ? Messages.FormatGameDuration(page.Totals.OnDuty) : "—",
                "à l'arrêt, au travail");

        yield return new StatTile("PARCOURUS",
            figures is { DistanceKm: > 0 } ? Messages.FormatKm(figures.DistanceKm) : "—",
            "selon l'odomètre");

        yield return new StatTile("CONSOMMATION",
            Messages.FormatLitresPer100(figures?.LitresPer100Km),
            "moyenne de la journée");

        yield return new StatTile("AMENDES",
            Messages.FormatMoney(page.Fines),
            page.FineCount != 0
                ? $"{page.FineCount} amende{(page.FineCount > 1 ? "s" : string.Empty)} du jeu"
                : "aucune amende");

        yield return new StatTile("GAGNÉ",
            Messages.FormatMoney(page.Earned),
            "livraisons moins pénalités");
    }

    /// <summary>Les tuiles de détail, sous la grille.</summary>
    private static IEnumerable<StatTile> DetailTiles(DayPage page)
    {
        var figures = page.Figures;
        // Averages and per-minute figures are only meaningful when the figures are timed;
        // otherwise they turn into dashes, while maxima and shares come straight from the figures.
        var timed = figures is { IsTimed: true } ? figures : null;

        yield return new StatTile("VITESSE MOYENNE",
            Messages.FormatSpeed(timed?.AverageSpeedKmh),
            "en roulant");

        // Here a maximum speed of zero or below is shown as a dash; DrivingDetails instead takes
        // the maximum only from timed figures.
        yield return new StatTile("VITESSE MAXIMALE",
            Messages.FormatSpeed(figures is { MaxSpeedKmh: > 0 } f ? f.MaxSpeedKmh : null),
            null);

        yield return new StatTile("AU-DESSUS DE LA LIMITE",
            GameMinutes(timed?.OverLimitMinutes),
            "heures du jeu");

        yield return new StatTile("FREIN MOTEUR ARMÉ",
            Messages.FormatShare(figures?.EngineBrakeShare),
            "interrupteur allumé, en roulant");

        yield return new StatTile("FREINS : TEMP. MAX",
            Messages.FormatTemperature(figures?.MaxBrakeTemperatureC),
            null);

        yield return new StatTile("RALENTI",
            GameMinutes(timed?.IdleMinutes),
            "moteur en marche à l'arrêt");

        yield return new StatTile("CARBURANT AJOUTÉ",
            page.RefuelLitres > 0 ? Messages.FormatLitres(page.RefuelLitres) : "—",
            null);

        yield return new StatTile("PÉAGES ET TRAVERSIERS",
            Messages.FormatMoney(page.Tolls),
            null);

        yield return new StatTile("COUCHETTE", Messages.FormatGameDuration(page.Totals.Sleeper), "sommeil");
        yield return new StatTile("REPOS", Messages.FormatGameDuration(page.Totals.OffDuty), "hors service");
    }

    /// <summary>
    /// Les voyages de la journée : les livrés et annulés d'abord (dans l'ordre du
    /// jeu), puis, le cas échéant, la mission en cours, toujours en dernier — elle
    /// n'a pas encore de résultat.
    /// </summary>
    private static IEnumerable<TripCard> TripCards(DayPage page)
    {
        foreach (var trip in page.Trips)
        {
            yield return TripCardOf(trip);
        }

        // The trip under way is shown only when the page has a "now" minute; without one its
        // elapsed time cannot be computed.
        if (page.TripUnderWay is { } underWay && page.NowMinuteOfDay is { } nowMinute)
        {
            var job = underWay.Job;
            // The elapsed time is absolute game minutes: day × 1440 plus the minute of the day,
            // minus the trip start. For example day 3 at 600 minus a start of 4000 gives 4920 +
            // 600 − 4000 = 1520 minutes. Math.Max below hides a negative result when the start
            // lies after the computed now.
            var minutes = page.Day * MinutesInDay + nowMinute - underWay.StartGameMinute;

            yield return new TripCard(
                Messages.JobRoute(job),
                Messages.TripDetail(job.SourceCompany, job.DestinationCompany, job.Cargo, job.MassKg),
                "En route",
                ChipTone.Accent,
                [
                    new FigureRow("Distance jusqu'ici",
                        underWay.Figures.DistanceKm > 0 ? Messages.FormatKm(underWay.Figures.DistanceKm) : "—"),
                    new FigureRow("Durée (jeu)", Messages.FormatGameDuration(System.Math.Max(0, minutes))),
                    new FigureRow("Revenu prévu", job.Income > 0 ? Messages.FormatMoney(job.Income) : "—"),
                    new FigureRow("Consommation", Messages.FormatLitresPer100(underWay.Figures.LitresPer100Km)),
                ],
                DrivingDetails(underWay.Figures));
        }
    }

    /// <summary>Une carte de voyage : ce qui s'est fait, ce qu'il a rapporté, à quel prix.</summary>
    private static TripCard TripCardOf(Trip trip)
    {
        var figures = trip.Figures;
        // The trip's own distance comes first; the odometer figures are used only when it is zero
        // or missing, and 0 leads to a dash.
        var distance = trip.DistanceKm > 0 ? trip.DistanceKm : figures?.DistanceKm ?? 0;
        // The game duration falls back to end minus start when both are known; otherwise it is
        // null and shown as a dash, as is any value that is not positive.
        var gameMinutes = trip.GameMinutes > 0
            ? trip.GameMinutes
            : trip.EndGameMinute is { } end && trip.StartGameMinute is { } start
                ? end - start
                : null as long?;

        // Any outcome other than Delivered counts as not on time: a red chip, a "Pénalité" label,
        // and dashes for the per-km and damage rows.
        var onTime = trip.Outcome == TripOutcome.Delivered;

        return new TripCard(
            Messages.TripRoute(trip),
            Messages.TripDetail(trip.SourceCompany, trip.DestinationCompany, trip.Cargo, trip.MassKg),
            Messages.TripOutcomeText(trip),
            onTime ? (trip.IsLate ? ChipTone.Warning : ChipTone.Good) : ChipTone.Bad,
            [
                new FigureRow("Distance", distance > 0 ? Messages.FormatKm(distance) : "—"),
                new FigureRow("Durée (jeu)",
                    gameMinutes is > 0 ? Messages.FormatGameDuration(gameMinutes.Value) : "—"),
                new FigureRow(onTime ? "Revenu" : "Pénalité",
                    trip.Revenue != 0 ? Messages.FormatMoney(System.Math.Abs(trip.Revenue)) : "—"),
                new FigureRow("Revenu / km",
                    onTime ? Messages.FormatPerKm(distance > 0 ? trip.Revenue / distance : null) : "—"),
                new FigureRow("Dommages cargaison",
                    onTime ? Messages.FormatPercentPrecise(trip.CargoDamage) : "—"),
                new FigureRow("Consommation", Messages.FormatLitresPer100(figures?.LitresPer100Km)),
            ],
            [
                new FigureRow("Usure camion / remorque",
                    onTime
                        ? $"{Messages.FormatPercentPrecise(trip.TruckWear)} / {(trip.TrailerWear is { } trailerWear ? Messages.FormatPercentPrecise(trailerWear) : "—")}"
                        : "—"),
                .. DrivingDetails(figures),
                new FigureRow("Camion", trip.Truck ?? "—"),
            ]);
    }

    /// <summary>Les lignes de conduite d'un trajet.</summary>
    private static IReadOnlyList<FigureRow> DrivingDetails(DriveFigures? figures)
    {
        var timed = figures is { IsTimed: true } ? figures : null;

        return
        [
            new FigureRow("Vitesse moyenne", Messages.FormatSpeed(timed?.AverageSpeedKmh)),
            new FigureRow("Vitesse maximale", Messages.FormatSpeed(timed?.MaxSpeedKmh)),
            new FigureRow("Au-dessus de la limite", GameMinutes(timed?.OverLimitMinutes)),
            new FigureRow("Frein moteur", Messages.FormatShare(figures?.EngineBrakeShare)),
            new FigureRow("Freins : temp. max", Messages.FormatTemperature(figures?.MaxBrakeTemperatureC)),
            new FigureRow("Ralenti", GameMinutes(timed?.IdleMinutes)),
        ];
    }

    /// <summary>Une durée en minutes du jeu, ou un tiret si elle est absente.</summary>
    private static string GameMinutes(double? minutes) =>
        minutes is { } value
            ? Messages.FormatGameDuration((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero))
            : "—";

    /// <summary>Vide une liste observable et y verse les nouveaux éléments.</summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        // Clearing and re-adding raises a Reset and then one Add per item; the collection is never
        // swapped, so the XAML bindings keep the same instance.
        target.Clear();
        foreach (var item in items)
        {
            target.Add(item);
        }
    }
}
