namespace EvsaNex.Core.Telemetry;

/// <summary>A handful of truck signals: shifter inputs, air brakes and the
/// mandatory break.</summary>
public sealed record TruckDetails(
    string ShifterType,
    double InputClutch,
    double EffectiveClutch,
    uint HShifterSlot,
    double AirPressurePsi,
    double AirWarningPsi,
    double AirEmergencyPsi,
    int? MandatoryBreakMinutes,
    string TruckBrandId,
    string TruckId,
    string PlateKey,
    string PlateCountryId)
{
    /// <summary>
    /// Exact, case-sensitive match; any other shifter type string counts as not an H-shifter.
    /// </summary>
    public bool IsHShifter => ShifterType == "hshifter";
}
