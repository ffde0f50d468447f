namespace EvsaNex.Core.Game;

/// <summary>
/// The named driving settings and their values, defined once so a profile's current settings can be detected, applied, and put back.
/// </summary>
public static class DrivingPresets
{
    /// <summary>
    /// Every preset, from most relaxed to most demanding.
    /// </summary>
    public static IReadOnlyList<DrivingPreset> All { get; } = Enum.GetValues<DrivingPreset>();

    /// <summary>
    /// The settings a preset changes, in the order they are read, written, and checked.
    /// </summary>
    public static IReadOnlyList<DrivingSetting> Settings { get; } =
    [
        new("g_truck_stability", SettingScope.Profile, "0.5", "0.35", "0.2", "0.0"),
        new("g_trailer_stability", SettingScope.Profile, "0.5", "0.35", "0.2", "0.0"),
        new("g_suspension_stiffness", SettingScope.Profile, "1.0", "1.0", "0.8", "0.6"),
        new("g_cabin_suspension_stiffness", SettingScope.Profile, "1.0", "1.0", "0.8", "0.6"),
        new("g_driveshaft_torque", SettingScope.Profile, "0.0", "0.0", "0.5", "1.0"),
        new("g_hardcore_simulation", SettingScope.Profile, "0", "0", "1", "1"),
        new("g_fuel_simulation", SettingScope.Profile, "0", "1", "1", "1"),
        new("g_lane_assistant", SettingScope.Profile, "2", "1", "0", "0"),
        new("g_blind_spot", SettingScope.Profile, "1", "1", "1", "0"),
        new("g_engine_start_auto", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_automatic_headlights", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_automatic_high_beams", SettingScope.Profile, "1", "0", "0", "0"),
        new("g_blinker_auto_off", SettingScope.Profile, "1", "1", "1", "0"),
        new("g_park_brake_init", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_motor_brake_auto", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_retarder_auto", SettingScope.Profile, "1", "0", "0", "0"),
        new("g_hill_brake_assist", SettingScope.Profile, "1", "1", "1", "0"),
        new("g_emergency_brake", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_auto_diff_lock", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_axle_drop_auto", SettingScope.Profile, "1", "1", "1", "0"),
        new("g_adviser_auto_parking", SettingScope.Profile, "1", "1", "0", "0"),
        new("g_bumps", SettingScope.Global, "0.5", "1.0", "1.0", "1.25"),
        new("g_rain_sensor", SettingScope.Global, "1", "1", "0", "0"),
        new("g_abs", SettingScope.Global, "1", "1", "1", "1"),
        new("g_anti_slip", SettingScope.Global, "1", "1", "1", "1"),
    ];

    /// <summary>
    /// The settings owned by a scope.
    /// </summary>
    public static IReadOnlyList<DrivingSetting> In(SettingScope scope) => Settings.Where(setting => setting.Scope == scope).ToList();

    /// <summary>
    /// The hardest preset whose every setting provided meets it, or null when none is met.
    /// </summary>
    public static DrivingPreset? Hardest(IReadOnlyDictionary<string, string> values)
    {
        // Checks the whole list, global settings included, so a profile whose global file is
        // relaxed cannot read as a harder preset than that file allows.
        return Hardest(values, Settings);
    }

    /// <summary>
    /// The hardest preset whose every one of the settings provided meets it.
    /// </summary>
    public static DrivingPreset? Hardest(IReadOnlyDictionary<string, string> values, IReadOnlyList<DrivingSetting> settings)
    {
        // Walks the presets from most demanding down and stops at the first one met, so a profile
        // meeting several presets reports the hardest. A setting absent from the dictionary is
        // passed as null to Meets; the result is null when no preset is met.
        return All.Reverse().Where(preset => settings.All(setting => setting.Meets(preset, values.TryGetValue(setting.Cvar, out var value) ? value : null))).Select(static preset => (DrivingPreset?)preset).FirstOrDefault();
    }

    /// <summary>
    /// The settings whose values fall short of a preset.
    /// </summary>
    public static IReadOnlyList<DrivingSetting> Missing(DrivingPreset preset, IReadOnlyDictionary<string, string> values)
    {
        var missing = new List<DrivingSetting>();
        // The same null stands in for a setting absent from the dictionary, so an unread setting
        // is listed as falling short whenever Meets rejects null.
        missing.AddRange(Settings.Where(setting => !setting.Meets(preset, values.TryGetValue(setting.Cvar, out var value) ? value : null)));
        // Returned read-only so callers cannot add to the list they were given.
        return missing.AsReadOnly();
    }
}
