/*
 * Builds "level/gearbox" labels such as "normal/sync" from driving fingerprints. OfFiles labels a
 * single reading. Observed combines the readings taken at a run's start and after its exit.
 * OfDelivery finds the run that covers a delivery time for one profile and passes that run's
 * readings to Observed. NameOf turns null, or any preset other than the four listed, into
 * "custom".
 */
namespace EvsaNex.Core.Game;

public static class DrivingLevel
{
    public const string Custom = "custom";
    public const string Sync = "sync";
    public const string NonSync = "nonsync";

    public static string NameOf(DrivingPreset? preset) => preset switch
    {
        DrivingPreset.Arcade => "arcade",
        DrivingPreset.Normal => "normal",
        DrivingPreset.SemiRealistic => "semi",
        DrivingPreset.Realistic => "realistic",
        _ => Custom
    };

    /// <summary>
    /// A set Grade takes precedence. Otherwise a fingerprint flagged IsGraded counts as Arcade.
    /// Only then does the plain Preset apply, and it may be null.
    /// </summary>
    public static DrivingPreset? ExperienceOf(DrivingFingerprint fingerprint) =>
        fingerprint.Grade ??
        (fingerprint.IsGraded ? DrivingPreset.Arcade : fingerprint.Preset);

    public static string OfFiles(DrivingFingerprint fingerprint) =>
        NameOf(ExperienceOf(fingerprint)) + "/" +
        (fingerprint.IsNonSynchronized ? NonSync : Sync);

    public static string? Observed(
        DrivingFingerprint? start,
        DrivingFingerprint? end,
        string? shifter)
    {
        var readings = new[] { start, end }.Where(reading => reading is not null)
            .Select(reading => reading!).ToList();
        if (readings.Count == 0)
            return null;

        var presets = readings.Select(ExperienceOf).ToList();
        // If any reading has no preset, the whole label is custom. Otherwise Min takes the
        // smallest preset in DrivingPreset's declared order across both readings.
        var level = presets.Any(preset => preset is null)
            ? Custom
            : NameOf(presets.Min());
        // The gearbox counts as non-synchronized only when both readings exist, both say so, and
        // the shifter is exactly "hshifter". A single reading always yields sync.
        var nonSync = readings.Count == 2 &&
                      readings.All(reading => reading.IsNonSynchronized) &&
                      shifter == "hshifter";
        return level + "/" + (nonSync ? NonSync : Sync);
    }

    public static string? OfDelivery(
        IReadOnlyList<DrivingRun>? runs,
        DateTimeOffset at,
        string? profile,
        string? shifter)
    {
        if (runs is null || profile is null) return null;
        // LastOrDefault keeps the latest matching run in list order. A null start or end bound
        // leaves that side open, so a run with an unknown start matches any earlier time.
        var run = runs.LastOrDefault(candidate =>
            (candidate.StartedAt is null || candidate.StartedAt <= at) &&
            (candidate.EndedAt is null || candidate.EndedAt >= at) &&
            (candidate.AtStart.ContainsKey(profile) ||
             candidate.AfterExit.ContainsKey(profile)));
        if (run is null) return null;
        DrivingFingerprint? start = run.AtStart.TryGetValue(profile, out var opened) ? opened : null;
        DrivingFingerprint? end = run.AfterExit.TryGetValue(profile, out var closed) ? closed : null;
        return Observed(start, end, shifter);
    }
}
