using EvsaNex.Core.Game;

namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// Re-grades stored levels against the settings table an earlier release
/// graded with, so rows recorded before the coupling setting counted are
/// raised to the preset they proved.
/// </summary>
public static class CouplingRegrade
{
    /// <summary>The coupling, as its CVAR.</summary>
    public const string Cvar = "g_trailer_advanced_coupling";

    /// <summary>
    /// The settings the earlier release graded against. This is a SNAPSHOT,
    /// frozen here so it keeps reproducing that release's grade for every
    /// row.
    /// </summary>
    public static IReadOnlyList<DrivingSetting> LegacySettings { get; }

    /// <summary>
    /// The CVARs of <see cref="LegacySettings"/>, with the non-synchronized
    /// gearbox's CVAR appended.
    /// </summary>
    public static IReadOnlyList<string> LegacyCvars { get; }

    public static string LegacyHash(IReadOnlyDictionary<string, string> values) =>
        DrivingFingerprint.HashOf(values, LegacyCvars);

    /// <summary>
    /// The hardest preset the legacy settings grade a reading at, or null
    /// when they grade none.
    /// </summary>
    public static DrivingPreset? LegacyGrade(IReadOnlyDictionary<string, string> values) =>
        DrivingPresets.Hardest(values, LegacySettings);

    static CouplingRegrade()
    {
        LegacySettings =
        [
            new DrivingSetting("g_truck_stability", SettingScope.Profile, "0.5", "0.35", "0.2", "0.0"),
            new DrivingSetting("g_trailer_stability", SettingScope.Profile, "0.5", "0.35", "0.2", "0.0"),
            new DrivingSetting("g_suspension_stiffness", SettingScope.Profile, "1.0", "1.0", "0.8", "0.6"),
            new DrivingSetting("g_cabin_suspension_stiffness", SettingScope.Profile, "1.0", "1.0", "0.8", "0.6"),
            new DrivingSetting("g_driveshaft_torque", SettingScope.Profile, "0.0", "0.0", "0.5", "1.0"),
            new DrivingSetting("g_hardcore_simulation", SettingScope.Profile, "0", "0", "1", "1"),
            new DrivingSetting("g_fuel_simulation", SettingScope.Profile, "0", "1", "1", "1"),

            // Driver aids
            new DrivingSetting("g_lane_assistant", SettingScope.Profile, "2", "1", "0", "0"),
            new DrivingSetting("g_blind_spot", SettingScope.Profile, "1", "1", "1", "0"),
            new DrivingSetting("g_engine_start_auto", SettingScope.Profile, "1", "1", "0", "0"),
            new DrivingSetting("g_automatic_headlights", SettingScope.Profile, "1", "1", "0", "0"),
            new DrivingSetting("g_automatic_high_beams", SettingScope.Profile, "1", "0", "0", "0"),
            new DrivingSetting("g_blinker_auto_off", SettingScope.Profile, "1", "1", "1", "0"),
            new DrivingSetting("g_park_brake_init", SettingScope.Profile, "1", "1", "0", "0"),
            new DrivingSetting("g_motor_brake_auto", SettingScope.Profile, "1", "1", "0", "0"),
            new DrivingSetting("g_retarder_auto", SettingScope.Profile, "1", "0", "0", "0"),
            new DrivingSetting("g_hill_brake_assist", SettingScope.Profile, "1", "1", "1", "0"),
            new DrivingSetting("g_emergency_brake", SettingScope.Profile, "1", "1", "0", "0"),
            new DrivingSetting("g_auto_diff_lock", SettingScope.Profile, "1", "1", "0", "0"),
            new DrivingSetting("g_axle_drop_auto", SettingScope.Profile, "1", "1", "1", "0"),

            // The coupling
            new DrivingSetting(Cvar, SettingScope.Profile, "0", "1", "1", "1"),
            new DrivingSetting("g_adviser_auto_parking", SettingScope.Profile, "1", "1", "0", "0"),

            // Global settings
            new DrivingSetting("g_bumps", SettingScope.Global, "0.5", "1.0", "1.0", "1.25"),
            new DrivingSetting("g_rain_sensor", SettingScope.Global, "1", "1", "0", "0"),
            new DrivingSetting("g_abs", SettingScope.Global, "1", "1", "1", "1"),
            new DrivingSetting("g_anti_slip", SettingScope.Global, "1", "1", "1", "1"),
        ];
        // The table's CVARs, then the gearbox option's.
        List<string> cvars = [];
        cvars.AddRange(LegacySettings.Select(setting => setting.Cvar));
        // The gearbox CVAR comes last, so legacy hashes cover it as well as the table.
        cvars.Add(DrivingOptions.Of(DrivingOption.NonSynchronizedGearbox).Cvar);
        LegacyCvars = cvars;

        Proven = BuildProven();
    }

    /// <summary>
    /// The legacy hash of each preset's own settings, keyed to that preset -
    /// so a row stored with one of them regrades to the level it proved.
    /// </summary>
    public static IReadOnlyDictionary<string, DrivingPreset> Proven { get; }

    /// <summary>
    /// Hashes every preset's settings with the coupling set to 0 or absent,
    /// and the gearbox option set to 0, 1 or absent.
    /// </summary>
    private static Dictionary<string, DrivingPreset> BuildProven()
    {
        var coupling = DrivingOptions.Of(DrivingOption.NonSynchronizedGearbox).Cvar;
        Dictionary<string, DrivingPreset> table = new(StringComparer.Ordinal);

        // Three presets, two coupling values and three gearbox values give 18 hashed combinations.
        foreach (var preset in new[] { DrivingPreset.Normal, DrivingPreset.SemiRealistic, DrivingPreset.Realistic })
        {
            foreach (var profileValue in new string?[] { "0", null })
            {
                foreach (var drive in new string?[] { "0", "1", null })
                {
                    Dictionary<string, string> baseline = LegacySettings
                        .ToDictionary(setting => setting.Cvar, setting => setting.ValueFor(preset), StringComparer.Ordinal);
                    // The coupling is pinned to 0 or left absent, whatever the preset's own table
                    // value is, so rows recorded before the coupling counted still match.
                    baseline[Cvar] = profileValue;
                    baseline[coupling] = drive;
                    // If two combinations hash alike, the later preset in this loop overwrites the
                    // earlier one.
                    table[LegacyHash(baseline)] = preset;
                }
            }
        }

        return table;
    }

    /// <summary>
    /// The level with its experience word raised to the preset its proven
    /// hash grades - or <paramref name="level"/> itself when nothing is
    /// raised: a hash that is not proven, a level that is not WORD/SUFFIX,
    /// a word that is not an experience, or a word already as strong as
    /// the proven preset.
    /// </summary>
    public static string? Raised(string? hash, string? level)
    {
        // A hash that no preset proved leaves the level unchanged.
        if (hash is null || !Proven.TryGetValue(hash, out var preset)) return level;

        var parts = level?.Split('/');
        // Only levels with exactly one slash are considered; anything else is returned unchanged.
        if (parts is not [var word, var suffix]) return level;
        if (RankingCategory.ExperienceOf(word) is not { } stored) return level;

        var proven = RankingCategory.ExperienceOf(preset);
        // A regrade only ever raises the level; a stored word at or above the proven preset is
        // kept.
        if (stored >= proven) return level;

        // The suffix after the slash is kept exactly as stored.
        return $"{RankingCategory.WordOf(proven)}/{suffix}";
    }

    /// <summary>
    /// A delivery's level raised to the weakest experience its counted
    /// readings show - or <paramref name="level"/> itself unless some
    /// reading's counted level differs from its stored one, every reading
    /// parses, and the weakest stored experience is the declared one.
    /// </summary>
    public static string? RaisedDelivery(
        string? level, IReadOnlyList<RunReading> runReadings)
    {
        // Only a delivery whose readings disagree is considered.
        if (RankingCategory.Parse(level) is not { } declared ||
            runReadings.Count == 0 ||
            !runReadings.Any(reading => reading.Counted != reading.Stored))
            return level;

        // A stored value that does not parse becomes null, and any null stops the regrade below.
        var stored = runReadings
            .Select(reading => RankingCategory.Parse(reading.Stored) is { } parsed
                ? (Experience?)parsed.Experience : null)
            .ToList();
        var counted = runReadings
            .Select(reading => RankingCategory.Parse(reading.Counted) is { } parsed
                ? (Experience?)parsed.Experience : null)
            .ToList();

        // The stored column and the counted column are BOTH
        // readable - or the row is left alone.
        if (stored.Any(experience => experience is null) ||
            counted.Any(experience => experience is null))
            return level;

        // The declared level must be what the stored readings support.
        if (stored.Min() != declared.Experience) return level;

        // Every counted value parsed and the list is non-empty, so Min has a value here.
        var measured = counted.Min()!.Value;
        // The result is never lower than, or equal to, the declared experience. For example,
        // declared 1 with counted readings 2 and 3 gives 2.
        if (measured <= declared.Experience) return level;

        // The declared gearbox flag is carried over; only the experience is raised.
        return new RankingCategory(measured, declared.NonSync).Word;
    }

    /// <summary>
    /// A run's stored level, and the level it is counted in.
    /// </summary>
    public readonly record struct RunReading(string? Stored, string? Counted);
}
