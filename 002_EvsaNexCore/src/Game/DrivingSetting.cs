/*
 * Describes the config variables behind driving options and presets. DrivingOptionSetting ties an
 * on/off option to one cvar and its two values, and a missing value means the default.
 * DrivingOptions holds the fixed table of these settings. DrivingSetting stores one cvar's value
 * for each preset and checks whether a value read from config matches a preset or goes at least as
 * far as it.
 */
using System.Globalization;

namespace EvsaNex.Core.Game;

public sealed record DrivingOptionSetting(
    DrivingOption Option,
    string Cvar,
    SettingScope Scope,
    string OnValue,
    string OffValue,
    bool OnByDefault)
{
    public string ValueFor(bool isOn) => isOn ? OnValue : OffValue;

    /// <summary>
    /// The value is trimmed first, so " 1" counts as on for the steering wheel. Null falls back to
    /// OnByDefault.
    /// </summary>
    public bool IsOn(string? value) =>
        value is null ? OnByDefault : value.Trim() == OnValue;
}

public static class DrivingOptions
{
    /// <summary>
    /// Single throws unless exactly one entry in All has this option.
    /// </summary>
    public static DrivingOptionSetting Of(DrivingOption option) =>
        All.Single(setting => setting.Option == option);

    public static IReadOnlyList<DrivingOptionSetting> In(SettingScope scope) =>
        All.Where(setting => setting.Scope == scope).ToList();

    public static IReadOnlyList<DrivingOptionSetting> All { get; } =
    [
        new(DrivingOption.SteeringWheel, "r_steering_wheel", SettingScope.Local, "1", "0", true),
        new(DrivingOption.NonSynchronizedGearbox, "g_hshifter_synchronized", SettingScope.Local, "0", "1", false)
    ];
}

public sealed record DrivingSetting(
    string Cvar,
    SettingScope Scope,
    string Arcade,
    string Normal,
    string SemiRealistic,
    string Realistic)
{
    public string ValueFor(DrivingPreset preset) => preset switch
    {
        DrivingPreset.Arcade => Arcade,
        DrivingPreset.Normal => Normal,
        DrivingPreset.SemiRealistic => SemiRealistic,
        _ => Realistic
    };

    public bool Matches(DrivingPreset preset, string? value) =>
        value is not null && ConfigCfgEditor.SameValue(value, ValueFor(preset));

    public bool Meets(DrivingPreset preset, string? value)
    {
        if (Matches(preset, value)) return true;
        // Beyond an exact match, values are compared as numbers in the direction from Arcade to
        // Realistic. With Arcade "0" and Realistic "2", a value "1.5" meets a preset whose value
        // is "1", but not one whose value is "2".
        if (!TryNumber(Arcade, out var arcade) || !TryNumber(Realistic, out var realistic))
            return false;
        // When both ends are equal there is no direction, so any non-null value passes.
        if (arcade == realistic)
            return value is not null;
        if (!TryNumber(value, out var number) || !TryNumber(ValueFor(preset), out var expected))
            return false;
        return realistic > arcade ? number >= expected : number <= expected;
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same in every locale. Null text fails to parse.
    /// </summary>
    private static bool TryNumber(string? text, out double number) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
}
