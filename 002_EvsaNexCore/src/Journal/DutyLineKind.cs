using EvsaNex.Core.IO;

namespace EvsaNex.Core.Journal;

/// <summary>
/// The kind of one duty-log line. A line this build does not recognise is <see cref="Unknown"/>.
/// </summary>
[UnknownEnumValue(DutyLineKind.Unknown)]
public enum DutyLineKind
{
	/// <summary>
	/// The numbering is pinned to start at zero and each later kind takes the next value, so a new
	/// kind goes just before Unknown and none is reordered or removed.
	/// </summary>
	DayStarted = 0,

	JobTaken,

	MechanicalStarted,

	EngineOffDone,

	EngineOffTooShort,

	AirPressureOk,

	MechanicalDone,

	LightSeen,

	TrailerPending,

	TrailerChecked,

	TrailerUncoupled,

	DefectFound,

	DefectRepaired,

	InspectionDone,

	Departure,

	WeighStation,

	WeighFineLinked,

	PauseStarted,

	PauseCounted,

	PauseTooShort,

	SleeperStarted,

	SleeperTooShort,

	YardStarted,

	YardEnded,

	PersonalUseStarted,

	PersonalUseEnded,

	DayEnded,

	GameFine,

	Offence,

	DayResumed,

	RestDone,

	IdleOnDuty,

	FinesOff,

	/// <summary>A duty line this build does not recognise.</summary>
	Unknown,
}
