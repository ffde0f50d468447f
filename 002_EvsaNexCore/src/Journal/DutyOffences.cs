/*
 * Defines the duty offence codes as string constants, marks duty copies of offences by an Id
 * prefix, and lists the four codes shown with the red badge.
 */
namespace EvsaNex.Core.Journal;

public static class DutyOffences
{
    public const string HoursExceeded = "hours_exceeded";
    public const string DefectiveVehicle = "defective_vehicle";
    public const string InspectionMissing = "inspection_missing";
    public const string OffDutyDriving = "off_duty_driving";

    public const string IdPrefix = "duty-";

    /// <summary>
    /// The match is ordinal and case-sensitive, so an Id of "Duty-7" does not count as a duty copy.
    /// </summary>
    public static bool IsDutyCopy(Offence offence) =>
        offence.Id.StartsWith(IdPrefix, StringComparison.Ordinal);

    public static readonly IReadOnlyList<string> RedBadge =
    [
        HoursExceeded,
        DefectiveVehicle,
        InspectionMissing,
        OffDutyDriving,
    ];
}
