namespace EvsaNex.Core.Journal;

/// <summary>
/// The reasons one action is judged.
/// </summary>
public enum DutyReason
{
	/// <summary>Judged with no reason.</summary>
	None,

	/// <summary>The driving limit is reached or past: stop driving now.</summary>
	DrivingLimit,

	/// <summary>Work on duty this day is at or past the working limit.</summary>
	OnDutyLimit,

	/// <summary>The window limit is reached.</summary>
	WindowLimit,

	/// <summary>The cycle limit is reached.</summary>
	CycleLimit,

	/// <summary>No day has been started today yet.</summary>
	NoDayStarted,

	/// <summary>Too many kilometres marked for personal use.</summary>
	PersonalUseOverKm,

	/// <summary>Personal use asked for while laden.</summary>
	PersonalUseLaden,

	/// <summary>The day has been started but the inspection has not.</summary>
	InspectionNotDone,

	/// <summary>A major defect is still written against the vehicle this day.</summary>
	MajorDefect,

	/// <summary>Minor defects were found and the repair grace has expired.</summary>
	MinorDefectOverdue,

	/// <summary>The vehicle is currently too fast.</summary>
	Speed,

	/// <summary>Moving right now, so there is nothing to stop for.</summary>
	Distance,

	/// <summary>The engine is running.</summary>
	EngineStarted,

	/// <summary>Rolling right now, so nothing can be declared at all.</summary>
	Moved,

	/// <summary>The parking brake is not on.</summary>
	ParkingBrakeOff,

	/// <summary>The game stopped publishing while the day was running.</summary>
	GameClosed,

	/// <summary>No air pressure read back yet.</summary>
	AirNotRead,

	/// <summary>The sleeper bunk was taken.</summary>
	SleeperReset,

	/// <summary>The driver's own condition.</summary>
	Driver,

	/// <summary>The mode is off.</summary>
	ModeOff,

	/// <summary>No break left to declare.</summary>
	NoPauseLeft,

	/// <summary>The vehicle has not rolled yet.</summary>
	NotRolledYet,

	/// <summary>A break would end too soon to be counted.</summary>
	RestTooShort,

	/// <summary>The vehicle is stopped.</summary>
	Stopped,

	/// <summary>Fines are off this profile.</summary>
	FinesOff,

	/// <summary>The fines state of this profile is unknown.</summary>
	FinesUnknown,
}
