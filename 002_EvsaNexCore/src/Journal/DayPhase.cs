namespace EvsaNex.Core.Journal;

/// <summary>The duty state the day is in now, for the badge's line and for what follows.</summary>
public enum DayPhase
{
	/// <summary>Nothing started today, or the evidence that would have started it is not there.</summary>
	OffDuty,

	/// <summary>The job is accepted and the vehicle started: the mechanical check comes first.</summary>
	Arrived,

	/// <summary>The mechanical check was asked to start and has not been closed out yet.</summary>
	Mechanical,

	/// <summary>The walk-round is being watched for the trailer prompt, the lights and the fit-for-use prompt.</summary>
	Visual,

	/// <summary>The check passed and nothing has been driven yet.</summary>
	Ready,

	/// <summary>Moving: driving time now fills the windows.</summary>
	Driving,

	/// <summary>Stopped in the weigh station.</summary>
	WeighStation,

	/// <summary>Stopped with a break counted from when it began.</summary>
	Pause,

	/// <summary>The sleeper bunk taken.</summary>
	Sleeper,

	/// <summary>Paid work inside a yard, stopped.</summary>
	Yard,

	/// <summary>Personal use declared.</summary>
	PersonalUse,
}
