using System.Globalization;
using EvsaNex.Core.Community;
using EvsaNex.Core.Game;
using EvsaNex.Core.Saves;
using EvsaNex.Core.Telemetry;
using static EvsaNex.Core.Localization.Messages;

namespace EvsaNex.Core.Journal;

/// <summary>
/// De fausses données cohérentes pour montrer l'application sans JEU ni télécommande: un registre
/// de bord crédible, une flotte qui roule et le garage de son entreprise. Elles passent
/// par les mêmes chemins que les vraies (l'historique rejoue les évènements bruts au moteur, le
/// direct envoie un état synthétique), de sorte que rien ici ne
/// ment plus qu'un vrai relevé: il est simplement écrit d'avance.
///
/// Tout y est fictif: un camionneur sans nom, des villes réelles et
/// des marchandises génériques. Il n'y a volontairement aucun identifiant Steam. Le profil de jeu ne
/// sert ici qu'à isoler l'exemple à l'intérieur du registre.
/// </summary>
public static class SampleJournal
{
    /// <summary>Le camionneur fictif du décor: un profil isolé dans son propre registre.</summary>
    public static readonly string SampleProfile = ProfileLocator.EncodeFolderName("Routier(qc)");

    /// <summary>Le compte fictif, tel qu'il paraît au palmarès et parmi les membres de l'entreprise.</summary>
    public const string SamplePublicId = "exemple-toi";

    /// <summary>L'entreprise du camionneur fictif; comme pour le compte, aucun vrai nom n'y figure.</summary>
    public const string CompanyName = "Transport Exemple";
    public const string CompanyTag = "EX";
    private const ulong Session = 133_000_000_000_000_000;
    private const int MinutesPerDay = 1440;
    private const int HistoryWeeks = 10;

    private sealed record SampleTrip(double HoursAgo, string From, string FromCompany, string To, string ToCompany,
        string Cargo, double Tonnes, double Km, long Revenue, int GameMinutes, bool IsLate = false,
        string Market = "freight_market", bool HasTrailerType = true);

    private static readonly SampleTrip[] Trips =
    [
        new(118, "Seattle", "Port of Seattle", "Spokane", "Sell Goods", "Bois d'œuvre", 20.5, 449, 21_480, 412),
        new(112, "Spokane", "Deepgrove", "Missoula", "Charged", "Tuyaux d'acier", 23, 318, 15_220, 301),
        new(96, "Missoula", "Bitumen", "Billings", "Plaster & Sons", "Gravier", 24.8, 552, 24_900, 498, false, "cargo_market"),
        new(74, "Billings", "Darchelle Uzau", "Rapid City", "Walbert", "Pièces de tracteur", 14.2, 508, 26_310, 471, true),
        new(69, "Rapid City", "Coastline Mining", "Cheyenne", "Voltison", "Minerai de lithium", 22.1, 487, 23_870, 455),
        new(50, "Cheyenne", "Global Mills", "Denver", "Wallbert", "Farine", 19.6, 163, 8_140, 152, false, "quick_job"),
        new(46, "Denver", "Sunshine Crops", "Salt Lake City", "Tidbit", "Fruits réfrigérés", 16.4, 845, 36_000, 782),
        new(26, "Salt Lake City", "Gallon Oil", "Boise", "Phoenix Freight", "Diesel", 25, 547, 31_250, 506),
        new(21, "Boise", "Bushnell Farms", "Portland", "Farmer's Barn", "Pommes de terre", 21.3, 692, 30_460, 640),
    ];

    /// <summary>Les amendes données par le jeu, en heures avant maintenant, vitesses en km/h.</summary>
    private static readonly (double HoursAgo, string Type, long Amount, double SpeedKmh, double LimitKmh)[] GameFines =
    [
        (71, "speeding_camera", 350, 121, 105),
    ];

    /// <summary>Les marchandises de l'historique, sur les <see cref="HistoryWeeks"/> semaines précédentes.
    /// Chaque voyage reçoit ensuite un genre de remorque d'après sa marchandise.</summary>
    private static readonly string[] HistoryCargoes =
    [
        "Bois d'œuvre", "Tuyaux d'acier", "Gravier", "Pièces de tracteur", "Fruits réfrigérés",
        "Diesel", "Farine", "Pommes de terre", "Machinerie lourde", "Papier journal",
    ];

    /// <summary>Les marchés des voyages de l'historique, pris à tour de rôle.</summary>
    private static readonly string[] HistoryMarkets =
        ["freight_market", "cargo_market", "freight_market", "quick_job", "external_contracts"];

    private static readonly (string Type, long Amount)[] HistoryFines =
    [("speeding_camera", 450), ("red_signal", 1000), ("no_lights", 250), ("crash", 800), ("avoid_weighing", 1500), ("speeding_camera", 600)];

    private static readonly (string City, string Company)[] HistoryPlaces =
    [
        ("Seattle", "Port of Seattle"), ("Spokane", "Deepgrove"), ("Missoula", "Bitumen"), ("Billings", "Darchelle Uzau"),
        ("Boise", "Bushnell Farms"), ("Portland", "Farmer's Barn"), ("Salt Lake City", "Gallon Oil"), ("Denver", "Sunshine Crops"),
        ("Cheyenne", "Global Mills"), ("Reno", "Wallbert"),
    ];

    /// <summary>L'usure du camion fictif.</summary>
    private static readonly WearSnapshot SampleWear = new(
        Engine: .031, Transmission: .012, Cabin: .147, Chassis: .094, Wheels: .062,
        TrailerBody: .021, TrailerChassis: .018, TrailerWheels: 0, Cargo: .066);

    /// <summary>
    /// Le registre complet de l'exemple: l'historique rejoué au moteur, les infractions, la journée de
    /// service et l'entreprise.
    /// </summary>
    public static JournalState Create(JournalRules rules, DateTimeOffset now, bool isSuspended = false, SampleDutyKind duty = SampleDutyKind.Road)
    {
        var state = new JournalState();
        var logbook = new Logbook(rules, state);
        ulong number = 0;
        long balance = 1_132_400;
        DateTimeOffset? bankAt = null;

        void emit(double hoursAgo, string type, string extra)
        {
            var at = now.AddHours(-hoursAgo);
            // The game clock ends at 594370 minutes now and runs four game minutes per real
            // minute, so 10 hours ago gives 594370 - 2400 = 591970; the clamp keeps very old
            // events from going below zero before the uint cast.
            var game = (uint)Math.Max(0, 594370 - hoursAgo * 60 * 4);
            // The event numbers increase by one per emitted event. After the replay, the last
            // value is handed to SampleDays.Lines so the closing minutes carry on from it.
            var json = string.Create(CultureInfo.InvariantCulture,
                $$"""{"v":1,"s":{{Session}},"n":{{++number}},"wall":{{at.ToUnixTimeSeconds()}},"game":{{game}},"odo":184000.0,"t":"{{type}}",{{extra}}}""");
            // A line that does not parse throws and shows the offending JSON, so a malformed
            // fixture fails loudly rather than being skipped.
            logbook.Apply(TelemetryEvent.Parse(json) ?? throw new InvalidOperationException(json));
        }

        // Le solde bancaire suit les mouvements enregistrés depuis le relevé précédent, plus un écart
        // que les évènements n'expliquent pas.
        void bank(double hoursAgo, long notExplained)
        {
            var at = now.AddHours(-hoursAgo);
            // The first reading only sets the starting balance. Each later reading adds the
            // recorded moves strictly after the previous reading and up to this one, skipping
            // Unexplained moves, plus the gap given, so each move is counted exactly once.
            if (bankAt is { } previous)
                balance += state.Moves.Where(move => move.Kind != MoneyKind.Unexplained && move.At > previous && move.At <= at)
                                    .Sum(move => move.Amount) + notExplained;
            logbook.ApplyBank(new BankReading { At = at, Balance = balance, Profile = SampleProfile });
            bankAt = at;
        }

        Action tripEvents(SampleTrip trip) => () =>
        {
            emit(trip.HoursAgo + 1.6, "job.started", string.Create(CultureInfo.InvariantCulture,
                $"\"cargo\":\"{trip.Cargo}\",\"massKg\":{trip.Tonnes * 1000:0},\"sourceCity\":\"{trip.From}\",\"sourceCompany\":\"{trip.FromCompany}\",\"destinationCity\":\"{trip.To}\",\"destinationCompany\":\"{trip.ToCompany}\",\"income\":{trip.Revenue},\"plannedKm\":{trip.Km:0},\"deadline\":{(trip.IsLate ? 1 : 0)},\"market\":\"{trip.Market}\",\"special\":0,\"trailerBody\":\"{(trip.HasTrailerType ? TrailerFor(trip.Cargo) : string.Empty)}\""));
            // The real duration is set between the start and the delivery, while the job is still
            // active, as game minutes at a 17:1 ratio: 412 game minutes gives about 1454 real
            // seconds.
            if (state.Active is { } active)
                active.RealSeconds = trip.GameMinutes * 60d / 17;
            emit(trip.HoursAgo, "job.delivered", string.Create(CultureInfo.InvariantCulture,
                $"\"revenue\":{trip.Revenue},\"xp\":{trip.Km * .9:0},\"cargoDamage\":{(trip.IsLate ? .04 : 0):0.000},\"distanceKm\":{trip.Km:0.0},\"gameMinutes\":{trip.GameMinutes},\"autoPark\":0,\"autoLoad\":0,\"truckWear\":0.060,\"trailerWear\":0.020"));
        };

        // Le genre de remorque qui convient à chaque marchandise.
        static string TrailerFor(string cargo) => cargo switch
        {
            "Bois d'œuvre" or "Tuyaux d'acier" => "flatbed",
            "Gravier" or "Minerai de lithium" => "dumper",
            "Fruits réfrigérés" => "refrigerated",
            "Diesel" => "fueltank",
            "Machinerie lourde" => "lowbed",
            _ => "dryvan",
        };

        static IEnumerable<SampleTrip> HistoryTrips()
        {
            var step = 0;
            for (var week = HistoryWeeks; week >= 1; week--)
            {
                // The weekly count cycles through 4 to 7 trips: week 10 gives 4 + 30 % 4 = 6, and
                // week 9 gives 4 + 27 % 4 = 7.
                var count = 4 + (week * 3) % 4;
                for (var trip = 0; trip < count; trip++)
                {
                    var (from, fromCompany) = HistoryPlaces[step % HistoryPlaces.Length];
                    // The destination index is step * 3 + 4 modulo 10. It differs from step modulo
                    // 10 for every step, because 2 * step + 4 is never a multiple of 10 when step
                    // is in 0 to 9 and its period matches.
                    var (to, toCompany) = HistoryPlaces[(step * 3 + 4) % HistoryPlaces.Length];
                    var minutes = 180 + (step * 137) % 720;
                    var rate = 38 + (step * 7) % 25;
                    // The trip lands on a day of week `week`, 150 hours in and 26 hours earlier
                    // per trip. The minutes value also serves as the distance and sets revenue as
                    // minutes × a rate of 38 to 62.
                    yield return new SampleTrip(week * 7 * 24 + 150 - trip * 26, from, fromCompany, to, toCompany,
                        HistoryCargoes[(step * 7) % HistoryCargoes.Length], HistoryWeeks + (step * 5) % 16, minutes,
                        minutes * rate, (int)(minutes * .92), IsLate: step % 11 == 5,
                        Market: HistoryMarkets[step % HistoryMarkets.Length], HasTrailerType: week <= 6);
                    step++;
                }
            }
        }

        var history = HistoryTrips().ToList();

        // Voyages, amendes, péages, pleins, traversier et relevés bancaires sont rejoués ensemble,
        // du plus ancien au plus récent.
        foreach (var (_, action) in Trips.Concat(history).Select(trip => (trip.HoursAgo, tripEvents(trip)))
            .Concat(GameFines.Select(fine => (fine.HoursAgo, (Action)(() => emit(fine.HoursAgo, "fined", string.Create(CultureInfo.InvariantCulture, $"\"offence\":\"{fine.Type}\",\"amount\":{fine.Amount},\"speed\":{fine.SpeedKmh / 3.6:0.000},\"limit\":{fine.LimitKmh / 3.6:0.000}"))))))
            .Concat(history.Where((_, index) => index % 4 == 2).Select((trip, index) =>
                (trip.HoursAgo + .7, (Action)(() => { var fine = HistoryFines[index % HistoryFines.Length]; emit(trip.HoursAgo + .7, "fined", string.Create(CultureInfo.InvariantCulture, $"\"offence\":\"{fine.Type}\",\"amount\":{fine.Amount},\"speed\":31.0,\"limit\":29.06")); }))))
            .Concat(history.Where((_, index) => index % 2 == 0).Select(trip => (trip.HoursAgo + .4, (Action)(() => emit(trip.HoursAgo + .4, "tollgate", string.Create(CultureInfo.InvariantCulture, $"\"amount\":{12 + trip.Km % 30:0}"))))))
            .Concat(history.Where((_, index) => index % 3 == 1).Select(trip => (trip.HoursAgo + .9, (Action)(() => emit(trip.HoursAgo + .9, "refuel", string.Create(CultureInfo.InvariantCulture, $"\"litres\":{280 + trip.Km % 260:0}.000,\"after\":560.000"))))))
            .Concat([
                (900.5, (Action)(() => emit(900.5, "ferry", "\"amount\":340,\"from\":\"Seattle\",\"to\":\"Bainbridge Island\""))),
                (640, (Action)(() =>
                {
                    // This start has no trailerBody, and it is cancelled an hour later, so it adds
                    // only a cancellation penalty and no delivery.
                    emit(641, "job.started", "\"cargo\":\"Explosifs\",\"massKg\":18000,\"sourceCity\":\"Reno\",\"sourceCompany\":\"Wallbert\",\"destinationCity\":\"Boise\",\"destinationCompany\":\"Tidbit\",\"income\":41000,\"plannedKm\":690,\"deadline\":0,\"market\":\"freight_market\",\"special\":0");
                    emit(640, "job.cancelled", "\"penalty\":4100");
                })),
                .. Enumerable.Range(0, HistoryWeeks + 1).Select(week => (hours: (HistoryWeeks - week) * 7d * 24 + 160, km: week switch { 4 => 12_500L, 0 => 0L, _ => -(14_000L + (week * 2350) % 9000) })).Select(reading => (reading.hours, (Action)(() => bank(reading.hours, reading.km)))),
                (60, (Action)(() => emit(60, "tollgate", "\"amount\":18"))),
                (30, (Action)(() => emit(30, "refuel", "\"litres\":412.000,\"after\":560.000"))),
            ])
            .OrderByDescending(happening => happening.Item1))
            action();

        // Les dernières minutes de conduite, rejouées à la suite de l'historique.
        foreach (var line in SampleDays.Lines(Session, number, now.AddMinutes(-5), 594_370))
            logbook.Apply(TelemetryEvent.Parse(line) ?? throw new InvalidOperationException(line));

        // Les infractions relevées par les règles de la communauté.
        static void AddCommunityOffence(JournalState state, JournalRules rules, DateTimeOffset at, string type, string detail)
        {
            // Each offence Id is made from its type and Unix second. The points lookup below
            // depends on these Ids being distinct, so two offences of one type in the same second
            // would clash.
            var rule = rules.OffenceFor(type);
            state.Offences.Add(new Offence
            {
                Id = $"exemple-{type}-{at.ToUnixTimeSeconds()}",
                At = at,
                Type = type,
                Label = rule.Label,
                IsFromGame = rule.IsFromGame,
                Detail = detail,
            });
        }

        AddCommunityOffence(state, rules, now.AddHours(-47), "speeding_minor", "118 km/h dans une zone de 105");
        // Under real-time hours of service the detail and driving values use real minutes;
        // otherwise they use game minutes.
        var realHours = rules.HoursOfService.IsRealTime;
        AddCommunityOffence(state, rules, now.AddHours(-22), "hours_exceeded",
            OffenceHoursDetail(realHours ? 211 : 811, realHours));
        AddCommunityOffence(state, rules, now.AddHours(-20), "harsh_braking", "De 96 à 61 km/h d'un coup");
        if (isSuspended)
        {
            AddCommunityOffence(state, rules, now.AddHours(-9), "speeding", OffenceSpeedDetail(175, 105));
            AddCommunityOffence(state, rules, now.AddHours(-8), "red_signal", string.Empty);
            AddCommunityOffence(state, rules, now.AddHours(-3), "wrong_way", string.Empty);
        }
        // The offences are sorted by time before the points are counted, because the permit tally
        // is taken in order.
        state.Offences.Sort((left, right) => left.At.CompareTo(right.At));

        // Les points suivent le même décompte que celui du permis.
        var points = PermitCalculator.Tickets(state.Offences, rules);
        foreach (var offence in state.Offences)
        {
            // Each offence's points are charged in full.
            offence.Points = points[offence.Id].Points;
            offence.Charged = offence.Points;
        }

        // Les amendes du jeu sont actives pour le profil fictif depuis trois mois.
        state.Fines = new Dictionary<string, FinesRecord>
        {
            [ProfileLocator.KeyOf(SampleProfile)] = new FinesRecord
            {
                State = FinesState.On,
                Since = now.AddDays(-90),
            },
        };

        // Un dernier relevé bancaire, quatre minutes avant maintenant, avec un écart inexpliqué.
        bank(4 / 60d, -71_340);

        // Le voyage en cours compte déjà 41 minutes réelles.
        state.Active.RealSeconds = 2460;
        // The speeds are in m/s, and 29.06 is the same limit value used in the replayed fines, so
        // the live state stays consistent with the history.
        state.LastSample = new DriveSample(now, Session, 594_370, IsPaused: false,
            SpeedMs: 26.4, LimitMs: 29.06,
            OdometerKm: 184_212, IsEngineOn: true,
            FuelLitres: 356);

        // La journée de service en cours, en minutes depuis le début du jour. En temps réel, les
        // segments sont ramenés à la durée déjà écoulée du jour.
        var scale = realHours ? Math.Max(1, logbook.NowMinute - logbook.CurrentDay * MinutesPerDay) / 1090d : 1;
        (int Start, int End, DutyStatus Status)[] times =
        [
            (0, 360, DutyStatus.Rest),
            (360, 390, DutyStatus.OnDuty),
            (390, 660, DutyStatus.Driving),
            (660, 705, DutyStatus.Rest),
            (705, 980, DutyStatus.Driving),
            (980, 1000, DutyStatus.OnDuty),
            (1000, 1090, DutyStatus.Driving),
        ];
        // Segments use absolute minutes, the day index × 1440 plus the offset, truncated toward
        // zero after scaling.
        state.Duty = times.Select(segment => new DutySegment
        {
            Start = logbook.CurrentDay * MinutesPerDay + (long)(segment.Start * scale),
            End = logbook.CurrentDay * MinutesPerDay + (long)(segment.End * scale),
            Status = segment.Status,
        }).ToList();

        // L'état des heures de la journée est ici synthétique, comme la route et les comptes ci-dessus.
        state.Hours = new HoursState
        {
            Basis = realHours ? "real" : "game",
            // 635 min de conduite un jour normal, 812 quand le permis est suspendu.
            DrivingMinutes = realHours ? 0 : isSuspended ? 812 : 635,
            DrivingRealSeconds = realHours ? (isSuspended ? 212 : 135) * 60 : 0,
            HasMovedSinceBreak = realHours,
            OvertimeOffences = isSuspended ? 1 : 0,
        };
        // Les totaux de conduite cumulés du camionneur fictif.
        state.Totals.DrivingGameMinutes = 5160;
        state.Totals.DrivingRealSeconds = 187200; // 52 h

        // Les évènements sans profil reviennent au profil fictif, avec les mêmes totaux.
        logbook.AssignUnattributed(SampleProfile);
        // The per-profile totals are copied after AssignUnattributed, so whatever that
        // reassignment computed is replaced by the global totals set just above.
        logbook.TotalsOf(SampleProfile).DrivingGameMinutes = state.Totals.DrivingGameMinutes;
        logbook.TotalsOf(SampleProfile).DrivingRealSeconds = state.Totals.DrivingRealSeconds;

        // L'onglet Entreprise lit l'instantané de la sauvegarde: garages, emprunts et chauffeurs engagés.
        state.MainProfile = SampleProfile;
        // The snapshot is polled four minutes ago, at the same moment as the last bank reading.
        var poll = now.AddMinutes(-4);
        state.ProfileRuns.Add(new ProfileRun
        {
            Start = now.AddDays(-12),
            Switches = [new ProfileSwitch { At = now.AddDays(-12), Profile = ProfileLocator.EncodeFolderName("Essais(qc)") }],
        });
        logbook.ApplyCompany(new CompanySnapshot(
            At: poll, Profile: SampleProfile, Trucks: 5, Trailers: 4,
            Garages: new SaveGarage[] { new("montreal", 3), new("boise", 2), new("reno", 0) },
            Loans: new SaveLoan[] { new(252_300, 400_000, 0.12, 70), new(38_400, 50_000, 0.20, 42) },
            Drivers: new SaveDriver[]
            {
                new("driver.exemple_1", "denver", "salt_lake_city", 118_400, 16_200, 7350, 11980, 4620, 7),
                new("driver.exemple_2", "boise", "portland", 64_900, 12_600, 5100, 7240, 2540, 5),
            }));

        // The duty day is built last, once the rest of the state exists.
        state.DutyDay = SampleDuty.Create(rules, now, Session, SampleWear, duty);

        return state;
    }

    /// <summary>Les membres de l'entreprise fictive, dont le camionneur de l'exemple.</summary>
    public static IReadOnlyList<CompanyMemberView> CompanyMembers(DateTimeOffset now) =>
    [
        new("exemple-2", "La Grande Ourse", now.AddDays(-60), IsCreator: true),
        new(SamplePublicId, "Camionneur Démo", now.AddDays(-21), IsCreator: false),
        new("exemple-8", "Ti-Loup du Nord", now.AddDays(-9), IsCreator: false),
    ];

    public static TelemetrySnapshot Live(JournalState state, bool isStopped = false)
    {
        // This session matches the one the history uses, so the live feed continues the same
        // session.
        const ulong session = 133_000_000_000_000_000;
        const ulong number = 40;
        const bool pauseOn = false;
        var sample = state.LastSample;
        var game = sample?.GameMinutes ?? 0;
        const double timeScale = 20;
        const double x = -98_214.3;
        const double y = 48.1;
        const double z = -41_877.9;
        const double heading = .12;
        var speed = isStopped ? 0 : 26.4;
        const double speedLimit = 29.06;
        var cruise = isStopped ? 0 : 26.4;
        const double odometer = 184_212;
        const double fuelLitres = 356;
        const double fuelCapacity = 568;
        const double fuelRangeKm = 862;
        const double fuelPerKm = .413;
        const double navigationMetres = 112_400;
        const double navigationSeconds = 4_260;
        const int restStopMinutes = 212;
        const int multiplayerOffset = 0;
        // The cruise control shows in the cruise speed; the switches carry no bit for it.
        var switches = TruckSwitches.Electric | TruckSwitches.LowBeam
            | (isStopped ? TruckSwitches.ParkingBrake : TruckSwitches.Engine);

        // The active job is shown with its cargo loaded, on its own deadline; there is none when
        // no job is active.
        return new TelemetrySnapshot(session, number, pauseOn, game, timeScale, x, y, z, heading,
            speed, speedLimit, cruise, odometer, fuelLitres, fuelCapacity, fuelRangeKm, fuelPerKm, navigationMetres, navigationSeconds,
            SampleWear, restStopMinutes, multiplayerOffset, switches,
            Job: state.Active is { } active ? new JobSnapshot(
                active.Cargo, active.MassKg, active.SourceCity, active.SourceCompany, active.DestinationCity,
                active.DestinationCompany, active.Income, active.PlannedKm,
                (uint)Math.Clamp(active.DeadlineGameMinutes, 0, uint.MaxValue), active.Market,
                IsCargoLoaded: true, IsSpecial: false, CargoId: active.CargoId) : null,
            GameId: "ats", GameVersion: 65_543, PluginVersion: 1, TruckBrand: "Kenworth", TruckName: "W900", Details: SampleDuty.Details());
    }

    /// <summary>
    /// Points left never go below zero. A distance of zero or less gives a rate of zero rather
    /// than a division by zero. Community fines are 250 per point lost, and only an account with no
    /// points lost earns the clean-week bonus.
    /// </summary>
    private static BoardEntry Driver(string id, string name, string? tag, int deliveries, double km, long revenue,
        int offences, int pointsLost, double longest, string route, JournalRules rules) => new(
        PublicId: id, Name: name, CompanyTag: tag ?? string.Empty, Deliveries: deliveries, DistanceKm: km, Revenue: revenue,
        Offences: offences, PointsLost: pointsLost, Points: Math.Max(0, rules.Saaq.Threshold - pointsLost),
        OffencesPer1000Km: km <= 0 ? 0 : Math.Round(offences / km * 1000, 2),
        CommunityFines: pointsLost * 250, Bonus: pointsLost == 0 ? rules.Permit.CleanWeekBonus : 0, LongestKm: longest, LongestRoute: route);

    /// <summary>Une entreprise de l'exemple, par le cumul de ses membres et le même taux d'infractions
    /// aux mille kilomètres qu'un compte.</summary>
    internal static CompanyBoardEntry Company(long id, string name, string? tag,
        params BoardEntry[] members)
    {
        var km = members.Sum(member => member.DistanceKm);
        var offences = members.Sum(member => member.Offences);
        // The company rate comes from summed offences over summed distance rather than an average
        // of member rates. For example, 1 offence over 6120 + 4012 km gives 0.1 per 1000 km.
        return new CompanyBoardEntry(id, name, tag, members.Length, members.Sum(member => member.Deliveries),
            km, members.Sum(member => member.Revenue), offences, members.Sum(member => member.PointsLost),
            km > 0 ? Math.Round(offences / km * 1000, 2) : 0);
    }

    /// <summary>Un palmarès d'exemple crédible, aux noms tous fictifs.</summary>
    public static CommunityLeaderboard Leaderboard(JournalRules rules, DateTimeOffset now)
    {
        var board = new[]
        {
            Driver("exemple-1", "Ti-Guy Transport", "TGT", 14, 6120, 284_300, 0, 0, 1104, "Seattle → Denver", rules),
            Driver("exemple-2", "La Grande Ourse", "OURS", 11, 5388, 251_900, 0, 0, 968, "Portland → Salt Lake City", rules),
            Driver("exemple-3", "Mado 18 roues", "TGT", 9, 4012, 198_450, 1, 1, 845, "Denver → Salt Lake City", rules),
            Driver(SamplePublicId, "Camionneur Démo", "OURS", 9, 4561, 217_630, 3, 4, 845, "Denver → Salt Lake City", rules),
            Driver("exemple-5", "Le Baron du bitume", null, 12, 4870, 302_800, 5, 9, 1320, "Los Angeles → Seattle", rules),
            Driver("exemple-6", "Pied pesant", null, 7, 2940, 141_200, 9, 12, 702, "Reno → Boise", rules),
            Driver("exemple-7", "Roger Sans-Freins", null, 6, 2115, 96_700, 8, 11, 611, "Phoenix → Las Vegas", rules),
        };
        // Each company is built from fixed board indexes, so reordering the board array changes
        // which members each company holds.
        var companies = new[]
        {
            Company(1, "Ti-Guy Transport", "TGT", board[0], board[2]),
            Company(2, "La Grande Ourse", "OURS", board[1], board[3]),
        };
        // The group board ranks the lowest offence rate first, breaking ties by distance. The
        // individual board lists only drivers with offences, highest rate first. Each list keeps
        // at most five.
        return new CommunityLeaderboard(
            Week: rules.WeekOf(now), GeneratedAt: now,
            BestHabits: board.OrderBy(driver => driver.OffencesPer1000Km).ThenByDescending(driver => driver.DistanceKm).Take(5).ToArray(),
            WorstHabits: board.Where(driver => driver.Offences > 0).OrderByDescending(driver => driver.OffencesPer1000Km).Take(5).ToArray(),
            TopEarners: board.OrderByDescending(driver => driver.Revenue).Take(5).ToArray(),
            TopDistance: board.OrderByDescending(driver => driver.DistanceKm).Take(5).ToArray(),
            LongestHauls: board.OrderByDescending(driver => driver.LongestKm).Take(5).ToArray(),
            CompanyBestHabits: companies.OrderBy(company => company.OffencesPer1000Km).ToArray(),
            CompanyTopEarners: companies.OrderByDescending(company => company.Revenue).ToArray(),
            CompanyTopDistance: companies.OrderByDescending(company => company.DistanceKm).ToArray());
    }
}
