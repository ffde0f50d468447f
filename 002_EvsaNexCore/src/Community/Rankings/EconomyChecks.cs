namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// The pay and XP ceilings of the game's economy, read from a published
/// document.
///
/// Every ceiling must be a positive, finite number, and a document with another
/// schema is refused rather than misread.
/// </summary>
/// <param name="Schema">The version of the contract. Anything else is a refusal.</param>
/// <param name="Set">The economy set the table belongs to.</param>
/// <param name="PayByLevel">The ceilings of the per-km pay and of the fixed part, for each level, as given by the formula and as the safe value.</param>
public sealed record EconomyChecks(
    int Schema,
    string Set,
    IReadOnlyDictionary<int, EconomyPayLevel> PayByLevel,
    double MaxOfferedPerPlannedKmAtLevel100,
    double FixedPartSafeAtLevel100,
    double SafeMaxXpPerKm,
    double SafeFixedXpPerJob)
{
    /// <summary>The one contract we read. Another one is refused rather than misread.</summary>
    public const int SupportedSchema = 1;

    /// <summary>The level whose row the legacy fields above describe.</summary>
    public const int ReferenceLevel = 100;

    /// <summary>The cumulative XP needed to reach each level; empty when the document gives none.</summary>
    public IReadOnlyList<long> XpTotalAtLevel { get; init; } = [];

    /// <summary>The longest job offered at each level; empty when the document gives none. The last entry holds for every level beyond the list.</summary>
    public IReadOnlyList<double> LongDistanceMaxKm { get; init; } = [];

    /// <summary>The cumulative XP at a level, or <c>null</c> when nothing is known for it.</summary>
    public long? XpToReach(int level)
    {
        // A negative level and a level past the list both give null, so a short table never reads
        // out of range.
        return level < 0 || level >= XpTotalAtLevel.Count ? null : XpTotalAtLevel[level];
    }

    /// <summary>
    /// The longest job offered at a level. The list's last entry is the
    /// fallback of any level beyond its table. <c>null</c> when nothing is
    /// known, which is not 0.
    /// </summary>
    public double? MaxJobKmAtLevel(int level)
    {
        // Level 250 with a three-entry list reads entry 2; an empty list gives null rather than 0,
        // so callers can tell unknown from no distance.
        return LongDistanceMaxKm.Count == 0 || level < 0
            ? null
            : LongDistanceMaxKm[Math.Min(level, LongDistanceMaxKm.Count - 1)];
    }

    // ------------------------------------------------------------ fetching

    /// <summary>Reads the document of the producer, and refuses it the moment its contract is not <see cref="SupportedSchema"/>.</summary>
    public static EconomyChecks Parse(string json)
    {
        using var document = System.Text.Json.JsonDocument.Parse(json);
        var root = document.RootElement;

        // The schema is checked before any other field is read, so a document of another contract
        // fails on its version and not on a field it happens to lack.
        var schema = root.GetProperty("schema").GetInt32();
        if (schema != SupportedSchema)
        {
            throw new System.Text.Json.JsonException($"economy-checks schema {schema}, {SupportedSchema} expected");
        }

        var pay = root.GetProperty("pay_ceiling");
        var perLevel = new SortedDictionary<int, EconomyPayLevel>();
        // Rows land in a SortedDictionary, and a key given twice keeps its last value; a name that
        // is not an integer throws FormatException rather than JsonException.
        foreach (var entry in pay.GetProperty("per_level").EnumerateObject())
        {
            var row = entry.Value;
            perLevel[int.Parse(entry.Name, System.Globalization.CultureInfo.InvariantCulture)] = new EconomyPayLevel(
                FormulaPerKm: Positive(row, "formula_per_km"),
                SafePerKm: Positive(row, "safe_per_km"),
                FormulaFixed: Positive(row, "formula_fixed"),
                SafeFixed: Positive(row, "safe_fixed"));
        }

        // A missing engine or xp object throws KeyNotFoundException from GetProperty; only the
        // levels and distance tables may be absent.
        var engine = pay.GetProperty("engine");
        var xp = root.GetProperty("xp");
        var result = new EconomyChecks(
            Schema: schema,
            Set: root.GetProperty("set").GetString() ?? throw new System.Text.Json.JsonException("economy-checks: no set"),
            PayByLevel: perLevel,
            MaxOfferedPerPlannedKmAtLevel100: Positive(engine, "max_offered_per_planned_km_at_level_100"),
            FixedPartSafeAtLevel100: Positive(engine, "fixed_part_safe_at_level_100"),
            SafeMaxXpPerKm: Positive(xp, "safe_max_xp_per_km"),
            SafeFixedXpPerJob: Positive(xp, "safe_fixed_xp_per_job_max"))
        {
            XpTotalAtLevel = xp.TryGetProperty("levels", out var levels) && levels.TryGetProperty("xp_total_at_level", out var total)
                ? [.. total.GetProperty("value").EnumerateArray().Select(value => value.GetInt64())]
                : Array.Empty<long>(),
            LongDistanceMaxKm = root.TryGetProperty("skills_revenue", out var skills) && skills.TryGetProperty("long_dist_max_km", out var distance)
                ? [.. distance.GetProperty("value").EnumerateArray().Select(value => value.GetDouble())]
                : Array.Empty<double>(),
        };

        return result;
    }

    /// <summary>The most a job of <paramref name="plannedKm"/> planned kilometres may pay at level 100: the fixed part, plus the pay per km.</summary>
    public double MaxOffered(int plannedKm)
    {
        // A negative distance counts as zero, so the ceiling never drops below the fixed part;
        // with fixed 500 and 20 per km, 100 km gives 2500.
        return FixedPartSafeAtLevel100 + MaxOfferedPerPlannedKmAtLevel100 * Math.Max(0, plannedKm);
    }

    /// <summary>
    /// The most that same job may pay at a known career level: the row of the
    /// level's own interval, not the level-100 row repeated. <c>null</c> when
    /// nothing is known for the level, which is not 0.
    /// </summary>
    public double? MaxOffered(int plannedKm, int? careerLevel)
    {
        // Unknown levels give null rather than the level-100 ceiling, so a level above the last
        // row is not checked against a lower row.
        if (PayRowFor(careerLevel) is not var (_, pay))
        {
            return null;
        }

        return pay.SafeFixed + pay.SafePerKm * Math.Max(0, plannedKm);
    }

    /// <summary>
    /// The row of a career level: the first row at or above the level.
    /// <c>null</c> above the last row, or with an empty table. Without a level,
    /// the level-100 row, its safe parts taken from the legacy fields.
    /// </summary>
    public (int Level, EconomyPayLevel Pay)? PayRowFor(int? careerLevel)
    {
        if (careerLevel is not { } level)
        {
            // The per-level row at 100 may be missing; the formula parts then fall back to the
            // legacy safe fields, and the safe parts always come from them.
            var reference = PayByLevel.GetValueOrDefault(ReferenceLevel);
            return (ReferenceLevel, new EconomyPayLevel(reference?.FormulaPerKm ?? MaxOfferedPerPlannedKmAtLevel100, MaxOfferedPerPlannedKmAtLevel100, reference?.FormulaFixed ?? FixedPartSafeAtLevel100, FixedPartSafeAtLevel100));
        }

        // Ordered by key so the first row at or above the level is the nearest ceiling: with rows
        // 10, 50 and 100, level 37 takes row 50.
        foreach (var (rowLevel, pay) in PayByLevel.OrderBy(entry => entry.Key))
        {
            if (rowLevel >= level)
            {
                return (rowLevel, pay);
            }
        }

        return null;
    }

    /// <summary>The most XP a delivery of <paramref name="distanceKm"/> kilometres may earn: the fixed XP, plus the XP per kilometre. Zero kilometres is still the fixed part, not zero.</summary>
    public double MaxXp(double distanceKm)
    {
        // Distance is clamped like pay, so 0 km or a negative reading still allows the fixed XP.
        return SafeFixedXpPerJob + SafeMaxXpPerKm * Math.Max(0, distanceKm);
    }

    private static double Positive(System.Text.Json.JsonElement element, string name)
    {
        var value = element.GetProperty(name).GetDouble();
        // Written as !(value > 0) so that NaN, which fails every comparison, is refused too.
        if (!(value > 0) || !double.IsFinite(value))
        {
            throw new System.Text.Json.JsonException($"economy-checks {name}: {value} is not a positive number");
        }

        return value;
    }
}
