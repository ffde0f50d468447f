namespace EvsaNex.Core.Journal;

/// <summary>
/// One row in the pre-departure evaluation, in the launcher's display order.
/// </summary>
public enum BadgeReason
{
	/// <summary>The mode is off: nothing to say.</summary>
	ModeOff,

	/// <summary>A day began without an inspection.</summary>
	DayWithoutInspection,

	/// <summary>Driving time is past the limit: take a rest now.</summary>
	HoursExceeded,

	/// <summary>A major defect found this day is waiting for a repair.</summary>
	DefectiveVehicle,

	/// <summary>Driven before a day was started.</summary>
	OffDutyDriving,

	/// <summary>The mode has only recently been turned on: no status yet.</summary>
	ModeTooRecent,

	/// <summary>Fines are off.</summary>
	FinesOff,

	/// <summary>The fines state has only recently been read: no status yet.</summary>
	FinesTooRecent,

	/// <summary>Fines were off on a day being looked back over.</summary>
	FinesOffDay,
}
