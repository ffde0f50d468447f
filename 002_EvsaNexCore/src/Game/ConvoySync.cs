// Aligns the configuration settings a convoy shares, and puts them back afterwards.
namespace EvsaNex.Core.Game;

/// <summary>One convoy setting of a given scope.</summary>
public sealed record ConvoySetting(
    string Cvar,
    string Value,
    SettingScope File,
    string? Label = null)
{
    /// <summary>The label shown to the driver: the given one, else a known one, else the Cvar.</summary>
    public string Name => Label ?? ConvoySync.KnownLabel(Cvar) ?? Cvar;
}

/// <summary>What one machine currently holds for a convoy setting.</summary>
public sealed record ConvoyMismatch(ConvoySetting Setting, string Current);

/// <summary>Which settings a convoy shares, and how to compare against them.</summary>
public static partial class ConvoySync
{
    /// <summary>The most settings one convoy may carry.</summary>
    public const int MaxSettings = 16;

    /// <summary>The longest label a setting may carry.</summary>
    public const int MaxLabelLength = 40;

    /// <summary>Known display names for some cvars, or null.</summary>
    public static string? KnownLabel(string cvar) => cvar switch
    {
        "g_traffic" => "Densité du trafic",
        "g_time_zones" => "Fuseaux horaires",
        "g_road_events" => "Événements sur la route",
        "g_bad_weather_factor" => "Chance de mauvais temps",
        "g_police" => "Amendes du jeu",
        _ => null,
    };

    /// <summary>The settings a new convoy starts with.</summary>
    public static IReadOnlyList<ConvoySetting> Default { get; } =
        [ new ConvoySetting("g_time_zones", "2", SettingScope.Profile) ];

    /// <summary>Accepted form of a cvar name.</summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^g_[a-z0-9_]{1,60}$")]
    public static partial System.Text.RegularExpressions.Regex CvarPattern();

    /// <summary>Accepted form of a setting value.</summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^[A-Za-z0-9.\-]{1,32}$")]
    public static partial System.Text.RegularExpressions.Regex ValuePattern();

    /// <summary>True when <paramref name="cvar"/> is managed by another part of the
    /// launcher rather than by the convoy.</summary>
    public static bool IsOwnedElsewhere(string cvar) =>
        cvar is "g_max_convoy_size" or "g_online_billboards" or "g_save_format"
            || DrivingPresets.Settings.Any(setting => setting.Cvar == cvar)
            || DrivingOptions.All.Any(setting => setting.Cvar == cvar);

    /// <summary>The settings that differ from what this machine currently holds.</summary>
    public static IReadOnlyList<ConvoyMismatch> Mismatches(
        IEnumerable<ConvoySetting> wanted, DrivingConfigFiles files) =>
        wanted.Select(setting => (setting, path: DrivingPresetService.PathOf(files, setting.File)))
            .Where(item => File.Exists(item.path))
            .Select(item => new ConvoyMismatch(
                item.setting, ConfigCfgService.ReadValue(item.path, item.setting.Cvar)))
            .Where(mismatch => !ConfigCfgEditor.SameValue(mismatch.Current, mismatch.Setting.Value))
            .ToList();
}

/// <summary>Aligns the settings a convoy shares, and can release them afterwards.</summary>
public sealed class ConvoySyncService(ConfigCfgService config)
{
    /// <summary>Suffix of the backup copy kept for convoy changes.</summary>
    public const string KeptCopySuffix = ".overdrive-dorlavan";

    /// <summary>
    /// Only these two scopes hold convoy settings, so HasKeptCopy and Restore check and put back
    /// these files and no others.
    /// </summary>
    private static readonly SettingScope[] Files = [SettingScope.Global, SettingScope.Profile];

    /// <summary>True when either configuration file has a kept copy from a convoy.</summary>
    /// <param name="files">Paths resolved once for the whole operation.</param>
    public bool HasKeptCopy(DrivingConfigFiles files) =>
        Files.Any(scope => config.HasKeptCopy(DrivingPresetService.PathOf(files, scope), KeptCopySuffix));

    /// <summary>Backs up each file and aligns every differing setting to the convoy's
    /// value.  Returns whether anything changed.</summary>
    /// <param name="wanted">Every setting the convoy carries.</param>
    /// <param name="files">Paths resolved once for the whole operation.</param>
    public bool Align(IEnumerable<ConvoySetting> wanted, DrivingConfigFiles files)
    {
        // Runs before any file is read or written, so a running game cannot overwrite the aligned
        // values on exit.
        config.EnsureGameClosed();
        var changed = false;

        // Groups by resolved path so that each file is backed up once and written once, however
        // many of its settings differ. Settings whose file does not exist never reach this loop,
        // since Mismatches drops them.
        foreach (var group in ConvoySync.Mismatches(wanted, files).GroupBy(
                     mismatch => DrivingPresetService.PathOf(files, mismatch.Setting.File)))
        {
            var values = group.Select(mismatch =>
                    KeyValuePair.Create(mismatch.Setting.Cvar, mismatch.Setting.Value))
                .ToList();

            // The backup is taken before the write, and per file, so a failure while writing one
            // file leaves the other file's copy untouched.
            config.BackUp(group.Key);
            // The |= keeps true once any file reports a change, so later files that were already
            // aligned cannot reset it.
            changed |= config.SetValues(group.Key, values, KeptCopySuffix).Changed;
        }

        return changed;
    }

    /// <summary>Puts back the bad weather chance held in the kept copy, when the current
    /// value is still the one the convoy imposed.  False when there is nothing to put
    /// back or the value was changed since.</summary>
    public bool ReleaseWinterWeather(DrivingConfigFiles files)
    {
        // The bad weather chance is only ever released from the profile file; the global file is
        // not checked here.
        var path = files.ProfileConfig;

        config.EnsureGameClosed();
        if (!File.Exists(path) || !config.HasKeptCopy(path, KeptCopySuffix))
        {
            return false;
        }

        var copy = config.Backups.PathOf(path, KeptCopySuffix);
        var writes = LauncherWrites.Load(copy);

        // This returns false when the value was changed after alignment, so a choice the driver
        // made since is never overwritten. It also returns false when there is no written record
        // or no imposed value.
        if (writes is null || !writes.Written.TryGetValue("g_bad_weather_factor", out var imposed) ||
            !ConfigCfgEditor.SameValue(ConfigCfgService.ReadValue(path, "g_bad_weather_factor"), imposed))
        {
            return false;
        }

        // When the kept copy does not hold the cvar, 0.07 is put back.
        var held = ConfigCfgEditor.ReadValue(File.ReadAllBytes(copy), "g_bad_weather_factor") ?? "0.07";

        // Nothing is written when the held value already matches, so there is no needless backup
        // or write.
        if (ConfigCfgEditor.SameValue(ConfigCfgService.ReadValue(path, "g_bad_weather_factor"), held))
        {
            return false;
        }

        // This is backed up like any other write, so the release can itself be undone from the
        // backup.
        config.BackUp(path);
        return config.SetValues(path, [KeyValuePair.Create("g_bad_weather_factor", held)], KeptCopySuffix).Changed;
    }

    /// <summary>Puts back every value the kept copies recorded as written, or the
    /// values named in <paramref name="alsoCvars"/> where a kept copy has no record.</summary>
    /// <param name="files">Paths resolved once for the whole operation.</param>
    /// <param name="alsoCvars">Cvars to put back where no record exists.</param>
    public RestoreResult Restore(DrivingConfigFiles files, IEnumerable<string> alsoCvars)
    {
        config.EnsureGameClosed();
        var paths = Files.Select(scope => DrivingPresetService.PathOf(files, scope)).ToList();

        // The check covers both files before anything is restored, so a missing file aborts the
        // whole restore rather than leaving one file restored and the other not.
        if (paths.FirstOrDefault(path => config.HasKeptCopy(path, KeptCopySuffix) && !File.Exists(path)) is { } missing)
        {
            throw new FileNotFoundException("A config file was not found.", missing);
        }

        var also = alsoCvars.ToList();

        return RestoreResult.Combine(
            paths.Select(path =>
            {
                // A recorded list of writes takes precedence; alsoCvars is only used for a file
                // whose kept copy carries no record.
                var copy = LauncherWrites.Load(config.Backups.PathOf(path, KeptCopySuffix));
                return config.RestoreValues(
                    path, copy is null ? also : [.. copy.Written.Keys], KeptCopySuffix);
            })
            .ToList());
    }
}
