namespace EvsaNex.Core.Journal;

/// <summary>The driver's duty status.</summary>
public enum DutyStatus
{
	/// <summary>At rest.</summary>
	Rest,

	/// <summary>On duty, not driving.</summary>
	OnDuty,

	/// <summary>Driving.</summary>
	Driving,

	/// <summary>Rest in the sleeper berth.</summary>
	Sleeper,
}
