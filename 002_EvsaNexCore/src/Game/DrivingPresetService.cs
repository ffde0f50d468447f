namespace EvsaNex.Core.Game;

/// <summary>
/// Applies a driving preset to a profile's config files, keeping one copy of each file it changes.
/// </summary>
public sealed class DrivingPresetService
{
    private ConfigCfgService config;

    /// <summary>
    /// Makes a service that rewrites the settings through a config file service.
    /// </summary>
    public DrivingPresetService(ConfigCfgService config)
    {
        this.config = config;
    }

    /// <summary>
    /// The suffix of the one copy kept of a file the preset changed.
    /// </summary>
    public const string KeptCopySuffix = ".overdrive-avant";

    /// <summary>
    /// The path of the copy kept of a profile's config.cfg.
    /// </summary>
    public string KeptCopyOf(string configPath)
    {
        return config.Backups.PathOf(configPath, KeptCopySuffix);
    }

    /// <summary>
    /// The preset a profile's settings already match, or null when they do not.
    /// </summary>
    public static DrivingPreset? Detect(DrivingConfigFiles files)
    {
        // Reads each setting from the file its scope names, so one dictionary holds profile and
        // global values side by side, keyed by cvar.
        var values = DrivingPresets.Settings.ToDictionary(setting => setting.Cvar, setting => ConfigCfgService.ReadValue(PathOf(files, setting.Scope), setting.Cvar));
        // Unlike Hardest, this takes the first preset in order, most relaxed first, that matches
        // exactly, so it reports the easiest preset whose values equal the files.
        return DrivingPresets.All.Where(preset => DrivingPresets.Settings.All(setting => setting.Matches(preset, values[setting.Cvar]))).Select(static preset => (DrivingPreset?)preset).FirstOrDefault();
    }

    /// <summary>
    /// Whether the setting one option sets is on in the current file.
    /// </summary>
    public static bool IsOn(DrivingOption option, DrivingConfigFiles files)
    {
        var setting = DrivingOptions.Of(option);
        return setting.IsOn(ConfigCfgService.ReadValue(PathOf(files, setting.Scope), setting.Cvar));
    }

    /// <summary>
    /// Whether a preset change is currently reversible, which holds while the kept copy exists.
    /// </summary>
    public bool HasKeptCopy(DrivingConfigFiles files)
    {
        // True as soon as any scope's file has a kept copy, so a partly applied change still
        // counts as reversible.
        return Enum.GetValues<SettingScope>().Any(scope => config.HasKeptCopy(PathOf(files, scope), KeptCopySuffix));
    }

    /// <summary>
    /// Sets every driving setting for a preset, keeping the original of each file it changed.
    /// </summary>
    public bool Apply(DrivingPreset preset, DrivingConfigFiles files)
    {
        // Grouped by file so each file is rewritten once with all its settings, not once per
        // setting.
        var settingsByFile = DrivingPresets.Settings.GroupBy(setting => PathOf(files, setting.Scope)).ToList();
        // Checked before any file is touched, since the game rewrites these files while running.
        config.EnsureGameClosed();
        // Every target file must exist before any is written, so a missing one stops the whole
        // preset instead of leaving some files changed and others not.
        var missing = settingsByFile.Select(group => group.Key).FirstOrDefault(path => !File.Exists(path));
        if (missing is not null)
        {
            throw new FileNotFoundException("A config file was not found.", missing);
        }

        var changed = false;
        foreach (var group in settingsByFile)
        {
            var updates = group.Select(setting => new KeyValuePair<string, string>(setting.Cvar, setting.ValueFor(preset))).ToList();
            // Or-ing keeps the result true once any file changed; each file still gets written
            // even after an earlier one reported a change.
            changed |= config.SetValues(group.Key, updates, KeptCopySuffix).Changed;
        }

        return changed;
    }

    /// <summary>
    /// Turns one option on or off, keeping the original of the file it changes.
    /// </summary>
    public bool SetOption(DrivingOption option, bool isOn, DrivingConfigFiles files)
    {
        var setting = DrivingOptions.Of(option);
        var path = PathOf(files, setting.Scope);
        var updates = new[] { new KeyValuePair<string, string>(setting.Cvar, setting.ValueFor(isOn)) };
        // Unlike Apply, this neither checks that the game is closed nor that the file exists
        // beforehand.
        return config.SetValues(path, updates, KeptCopySuffix).Changed;
    }

    /// <summary>
    /// Puts back the copy kept of each file a preset changed.
    /// </summary>
    public RestoreResult Restore(DrivingConfigFiles files)
    {
        config.EnsureGameClosed();
        // Only a file with a kept copy must exist; a scope never changed is allowed to be missing.
        var missing = Enum.GetValues<SettingScope>().Select(scope => PathOf(files, scope)).FirstOrDefault(path => config.HasKeptCopy(path, KeptCopySuffix) && !File.Exists(path));
        if (missing is not null)
        {
            throw new FileNotFoundException("A config file was not found.", missing);
        }

        // Every scope is restored, not only those with a copy, and the results are combined into
        // one.
        return RestoreResult.Combine([.. Enum.GetValues<SettingScope>().Select(scope => config.RestoreValues(PathOf(files, scope), OwnedCvars(scope), KeptCopySuffix))]);
    }

    /// <summary>
    /// The settings shared by every profile.
    /// </summary>
    public static IReadOnlyList<DrivingSetting> SharedByEveryProfile => DrivingPresets.In(SettingScope.Global);

    private static List<string> OwnedCvars(SettingScope scope)
    {
        // Includes option cvars as well as preset cvars, so a restore also undoes options set
        // through SetOption.
        return [.. DrivingPresets.In(scope).Select(setting => setting.Cvar).Concat(DrivingOptions.In(scope).Select(setting => setting.Cvar))];
    }

    internal static string PathOf(DrivingConfigFiles files, SettingScope scope)
    {
        // Any scope other than Profile or Global falls to the local config.
        return scope switch
        {
            SettingScope.Profile => files.ProfileConfig,
            SettingScope.Global => files.GlobalConfig,
            _ => files.LocalConfig,
        };
    }
}
