namespace EvsaNex.Core.Journal;

/// <summary>
/// Every rule the journal applies, in one bundle: the week, the permit and its SAAQ scale, the
/// offences the journal derives itself, the hours of service, the inspection, the day pages,
/// the rankings, the economy and the fuel estimate.
/// </summary>
public sealed record JournalRules(
    WeekRules Week,
    SaaqRules Saaq,
    PermitRules Permit,
    SpeedingRules Speeding,
    HarshBrakingRules HarshBraking,
    HoursOfServiceRules HoursOfService,
    InspectionRules Inspection,
    DayPageRules DayPage,
    RankingRules Rankings,
    EconomyRules Economy,
    FuelRules Fuel)
{
    /// <summary>The offence classes the journal recognises, by type.</summary>
    public IReadOnlyDictionary<string, OffenceRule> Offences { get; init; } =
        new Dictionary<string, OffenceRule>(StringComparer.Ordinal);

    /// <summary>
    /// The offence class of a type. An unknown type falls back on the generic class; with none
    /// either, on a class named after the type itself, with no points and no fine.
    /// </summary>
    public OffenceRule OffenceFor(string type) =>
        Offences.TryGetValue(type, out var rule) ? rule
        : Offences.TryGetValue(SaaqRules.GenericOffence, out var generic) ? generic
        : new OffenceRule(type, 0, 0);

    /// <summary>The start of the board week <paramref name="moment"/> belongs to.</summary>
    public DateTimeOffset WeekStart(DateTimeOffset moment) => Week.StartOf(moment);

    /// <summary>The label of the ISO week <paramref name="moment"/> belongs to, e.g. "2026-W19".</summary>
    public string WeekOf(DateTimeOffset moment) => PeriodRules.WeekOf(moment, Week).Label;

    /// <summary>The rules the launcher carries for when the community sends none.</summary>
    public static JournalRules BuiltIn { get; } = CreateBuiltIn();

    private static JournalRules CreateBuiltIn()
    {
        const int threshold = 15;
        var saaq = new SaaqRules("SAAQ, Code de la sécurité routière du Québec", threshold,
            PointsLifetimeMonths: 24, RepeatWindowMonths: 24, GreatExcessRepeatMonths: 120,
            GreatExcessFourthFrom: 4)
        {
            // Under the game's scale the suspension lengths and the window are counted in days.
            GameScale = new GameScaleRules(true, WeeklyRecoveryPoints: 3, GameScaleRules.Days)
            {
                Source = "Barème du jeu de la communauté",
                Bonus = new GameScaleBonus(MinDistanceKm: 100, PerfectDeliveries: 5, PointsBack: 1),
            },
            Revocation = new SaaqRevocation("SAAQ, révocation à 15 points", PreviousWindowMonths: 30,
                PointsRemoved: threshold, RemainingLifetimeMonths: 24)
            {
                PreviousMonths = [0, 1, 4],
                Rows = [new SaaqRevocationRow(threshold, [1, 3, 7])],
            },
            Offences = new Dictionary<string, SaaqOffenceRule>(StringComparer.Ordinal)
            {
                [SaaqRules.GenericOffence] = new(SaaqOffenceRule.NotMapped),
                ["speeding"] = new(SaaqOffenceRule.SpeedGrid, FineSource: "CSR, art. 299 et 516"),
                ["speeding_camera"] = new(SaaqOffenceRule.SpeedGridFineOnly, FineSource: "CSR, art. 299 et 516"),
                ["red_signal"] = new(SaaqOffenceRule.Always, 4, 100, 200, "CSR, art. 359"),
                ["wrong_way"] = new(SaaqOffenceRule.Always, 4, 100, 200, "CSR, art. 325"),
                ["hard_shoulder_violation"] = new(SaaqOffenceRule.Always, 2, 100, 200, "CSR, art. 326.1"),
                ["no_lights"] = new(SaaqOffenceRule.Always, 0, 100, 200, "CSR, art. 416"),
                ["avoid_weighing"] = new(SaaqOffenceRule.Always, 0, 300, 600, "CSR, art. 519.22"),
                ["avoid_inspection"] = new(SaaqOffenceRule.Always, 0, 300, 600, "CSR, art. 519.22"),
                ["damaged_vehicle_usage"] = new(SaaqOffenceRule.Always, 0, 100, 200, "CSR, art. 212"),
            },
            SpeedZones =
            [
                QuebecSpeedZone(greatExcessFrom: 40, upToLimitKmh: 60),
                QuebecSpeedZone(greatExcessFrom: 50, upToLimitKmh: 90),
                QuebecSpeedZone(greatExcessFrom: 60, upToLimitKmh: null),
            ],
        };

        return new JournalRules(
            new WeekRules(UtcOffsetHours: -5),
            saaq,
            new PermitRules(MaxPoints: threshold, OffenceLifetimeDays: 730, CleanWeekBonus: 2_500)
            {
                Recovery = new RecoveryRules(true, CleanDeliveries: 5, Points: 1),
            },
            new SpeedingRules(true, ToleranceKmh: 10, SustainSeconds: 10, MergeWithGameFineSeconds: 30)
            {
                Tiers =
                [
                    new SpeedTier(10, "speeding_minor"),
                    new SpeedTier(30, "speeding_major"),
                    new SpeedTier(50, "speeding_excessive"),
                ],
            },
            new HarshBrakingRules(true, DecelerationMs2: 4.5, MinimumSpeedKmh: 30, "harsh_braking"),
            new HoursOfServiceRules(
                Enabled: true,
                MaxDrivingMinutes: 180,
                BreakMinutes: 480,
                WarnBeforeMinutes: 30,
                OvertimeOffence: DutyOffences.HoursExceeded,
                OvertimeIntervalMinutes: 30,
                MovingSpeedKmh: 3,
                TimeSkipMinutes: 30,
                BreakRealMinutes: 30,
                ClockBasis: HoursOfServiceRules.RealClock,
                DayTimeZone: PeriodRules.SeasonZoneId,
                PauseRealMinutes: 10,
                PauseExtendsMinutes: 45,
                PausesPerBreak: 2,
                MaxOnDutyMinutes: 210,
                WindowMinutes: 240,
                CycleOnDutyMinutes: 1_200,
                CycleDays: 7,
                EnforceCycle: false,
                PersonalUseKmPerDay: 75,
                YardMaxKmh: 30,
                YardMaxKm: 2,
                ActionMaxKmh: 8,
                WeighMaxKmh: 15,
                WeighFineWindowMinutes: 10,
                BadgeDays: 30,
                IdleOnDutyMinutes: 15),
            new InspectionRules(EngineOffSeconds: 30, MinorWear: 0.05, MajorWear: 0.25, MinorRepairDays: 7),
            new DayPageRules(DaysKept: 8, SleepRestGainMinutes: 60, LongestRestMinutes: 720, OverLimitMarginKmh: 5),
            new RankingRules(PromotionHours: 72, ChangeDelayHours: 24,
                new FreshCareerRules(MaxLevel: 2, FirstJobs: 3), new SaveSwitchRules(AutosaveRealMinutes: 15)),
            new EconomyRules("def/economy_data.sii du jeu", QuickJobsLessPct: 20, OwnTrailerMorePct: 20),
            new FuelRules(1.10, "Prix moyen du diesel dans le jeu"))
        {
            Offences = new Dictionary<string, OffenceRule>(StringComparer.Ordinal)
            {
                // The game's own fines: the game bills them.
                [SaaqRules.GenericOffence] = new("Infraction", 0, 0),
                ["crash"] = new("Accident", 0, 0),
                ["avoid_sleeping"] = new("Conduite sans repos", 0, 0),
                ["wrong_way"] = new("Sens interdit", 4, 0),
                ["speeding_camera"] = new("Radar photo", 0, 0),
                ["no_lights"] = new("Phares éteints", 0, 0),
                ["red_signal"] = new("Feu rouge", 4, 0),
                ["speeding"] = new("Excès de vitesse", 0, 0),
                ["avoid_weighing"] = new("Balance évitée", 0, 0),
                ["illegal_trailer"] = new("Remorque interdite", 0, 0),
                ["avoid_inspection"] = new("Inspection évitée", 0, 0),
                ["illegal_border_crossing"] = new("Frontière franchie illégalement", 0, 0),
                ["hard_shoulder_violation"] = new("Conduite sur l'accotement", 2, 0),
                ["damaged_vehicle_usage"] = new("Véhicule endommagé", 0, 0),
                // What the journal derives itself.
                ["speeding_minor"] = new("Excès de vitesse léger", 1, 0, "journal"),
                ["speeding_major"] = new("Excès de vitesse important", 2, 0, "journal"),
                ["speeding_excessive"] = new("Grand excès de vitesse", 3, 0, "journal"),
                ["harsh_braking"] = new("Freinage brusque", 1, 0, "journal"),
                [DutyOffences.HoursExceeded] = new("Heures de conduite dépassées", 2, 0, "journal"),
                [DutyOffences.DefectiveVehicle] = new("Véhicule défectueux", 2, 0, "journal"),
                [DutyOffences.InspectionMissing] = new("Inspection avant départ manquante", 1, 0, "journal"),
                [DutyOffences.OffDutyDriving] = new("Conduite hors service", 2, 0, "journal"),
            },
        };
    }

    /// <summary>
    /// One tab of the Quebec speed grid. Points go by the band of the excess and double from the
    /// great excess on; the fine is 15 $ plus a rate per complete 5 km/h over (10 $ up to 20 km/h,
    /// 15 $ up to 30, 20 $ up to 45, 25 $ up to 60, 30 $ beyond), doubled in great excess. A row
    /// starts at 11 km/h over, at every band and at every 5 km/h, up to 120 km/h over.
    /// </summary>
    private static SpeedZone QuebecSpeedZone(int greatExcessFrom, int? upToLimitKmh)
    {
        const int upToExcess = 120;
        int[] bands = [11, 21, 31, 46, 61, 81, 101];
        int[] points = [1, 2, 3, 5, 9, 12, 15];
        int[] rates = [10, 15, 20, 25, 30, 30, 30];

        var starts = bands.Append(greatExcessFrom)
            .Concat(Enumerable.Range(3, upToExcess / 5 - 2).Select(step => step * 5))
            .Distinct().Order();
        var rows = starts.Select(from =>
        {
            int band = Array.FindLastIndex(bands, start => start <= from);
            bool great = from >= greatExcessFrom;
            long fine = (15 + from / 5 * rates[band]) * (great ? 2 : 1);
            return new SpeedRow(from, points[band] * (great ? 2 : 1), fine, great ? fine * 2 : fine);
        }).ToList();

        return new SpeedZone(greatExcessFrom, upToExcess, upToLimitKmh) { Rows = rows };
    }
}
