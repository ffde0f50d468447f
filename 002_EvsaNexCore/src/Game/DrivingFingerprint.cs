// The driving settings of one player's configuration, and how to tell one from another.
namespace EvsaNex.Core.Game;

/// <summary>The driving settings of one player's configuration, and how they differ
/// from another's.</summary>
public sealed class DrivingFingerprint
{
    /// <summary>The driving settings the fingerprint is made of, in order.</summary>
    public static IReadOnlyList<string> Cvars { get; } =
        [.. DrivingPresets.Settings.Select(setting => setting.Cvar), DrivingOptions.Of(DrivingOption.NonSynchronizedGearbox).Cvar];

    /// <summary>The values for each <see cref="Cvars"/>.</summary>
    public Dictionary<string, string?> Values { get; set; } = new();

    /// <summary>Stable digest of the driving settings.</summary>
    public string Hash { get; set; } = string.Empty;

    /// <summary>True when the driver plays with a non-synchronized gearbox.</summary>
    public bool IsNonSynchronized { get; set; }

    /// <summary>The preset the settings match exactly, or null for a mix that matches none.</summary>
    public DrivingPreset? Preset { get; set; }

    /// <summary>The hardest preset the settings reach.</summary>
    public DrivingPreset? Grade { get; set; }

    /// <summary>True once the settings have been graded.</summary>
    public bool IsGraded { get; set; }

    /// <summary>The fines setting of the profile; null where it was never read.</summary>
    public FinesState? Fines { get; set; }

    /// <summary>Reads the driving settings and the fines setting from a player's own
    /// configuration files.</summary>
    public static DrivingFingerprint Read(DrivingConfigFiles files)
    {
        // Ordinal matching keeps cvar lookups case-sensitive, which is consistent with the keys
        // built in Of and HashOf.
        var values = new Dictionary<string, string?>(StringComparer.Ordinal);

        foreach (var setting in DrivingPresets.Settings)
        {
            values[setting.Cvar] = ConfigCfgService.ReadValue(DrivingPresetService.PathOf(files, setting.Scope), setting.Cvar);
        }

        var constraint = DrivingOptions.Of(DrivingOption.NonSynchronizedGearbox);
        // The gearbox setting is read along with the preset settings because Cvars includes it, so
        // the hash covers it.
        values[constraint.Cvar] = ConfigCfgService.ReadValue(DrivingPresetService.PathOf(files, constraint.Scope), constraint.Cvar);

        var fingerprint = Of(values);
        // Fines are read apart from Of, so a fingerprint built from bare values keeps Fines null.
        fingerprint.Fines = GameFines.Of(ConfigCfgService.ReadValue(DrivingPresetService.PathOf(files, SettingScope.Profile), "g_police"));
        return fingerprint;
    }

    /// <summary>Builds a fingerprint from cvar values; a cvar missing from
    /// <paramref name="values"/> reads as unset.</summary>
    public static DrivingFingerprint Of(IReadOnlyDictionary<string, string?> values)
    {
        // Only Cvars are kept, so extra entries in values never change the hash, and missing ones
        // become null.
        var kept = Cvars.ToDictionary(
            cvar => cvar,
            cvar => values.TryGetValue(cvar, out var value) ? value : null,
            StringComparer.Ordinal);
        var constraint = DrivingOptions.Of(DrivingOption.NonSynchronizedGearbox);
        // The first preset in DrivingPresets.All that matches every setting is taken; a mix of
        // settings that fits no preset gives null.
        var preset = DrivingPresets.All
            .Where(candidate => DrivingPresets.Settings.All(setting => setting.Matches(candidate, kept[setting.Cvar])))
            .Select(candidate => (DrivingPreset?)candidate)
            .FirstOrDefault();

        return new DrivingFingerprint
        {
            Values = kept,
            IsNonSynchronized = constraint.IsOn(kept[constraint.Cvar]),
            Preset = preset,
            Grade = DrivingPresets.Hardest(kept),
            IsGraded = true,
            Hash = HashOf(kept, Cvars),
        };
    }

    // Numbers compare by value, so "1.0" and "1" read the same; unset reads as "∅".
    private static string? Canonical(string? value) =>
        value is null ? "∅" :
        double.TryParse(value, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var number)
            ? number.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : value.Trim();

    /// <summary>Stable digest of <paramref name="values"/>, sorted by cvar and
    /// newline-separated.  Unset reads as <c>"∅"</c>, numbers as their value.</summary>
    public static string HashOf(IReadOnlyDictionary<string, string?> values, IEnumerable<string> cvars)
    {
        var builder = new System.Text.StringBuilder();

        // Ordinal sorting makes the digest independent of the order in which cvars are given.
        foreach (var cvar in cvars.Order(StringComparer.Ordinal))
        {
            // Each line has the form "cvar=value\n", so the value of one cvar cannot blur into the
            // name of the next.
            builder.Append(cvar).Append('=')
                .Append(Canonical(values.TryGetValue(cvar, out var value) ? value : null)).Append('\n');
        }

        return Convert.ToHexString(
            System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(builder.ToString())))
            .ToLowerInvariant();
    }

    /// <summary>The cvars whose values differ from those of <paramref name="other"/>.</summary>
    public IReadOnlyList<string> Differences(DrivingFingerprint other)
    {
        var reasons = new List<string>();

        // Values are compared with SameValue rather than by hash, so this lists the cvars that
        // differ; a cvar absent from either fingerprint compares as null.
        reasons.AddRange(Cvars.Where(cvar =>
            !ConfigCfgEditor.SameValue(Values.GetValueOrDefault(cvar), other.Values.GetValueOrDefault(cvar))));

        return [.. reasons];
    }
}
