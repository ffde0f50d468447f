namespace EvsaNex.Core.Journal;

/// <summary>
/// The governed actions the pre-departure evaluation can judge, named so a caller asks about an
/// action by name.
/// </summary>
public enum DutyAction
{
	/// <summary>Starting the day.</summary>
	StartDay,

	/// <summary>Starting the inspection.</summary>
	StartInspection,

	/// <summary>Declaring the weigh station break.</summary>
	WeighStation,

	/// <summary>Declaring a counted break.</summary>
	Pause,

	/// <summary>Declaring sleeper rest.</summary>
	Sleeper,

	/// <summary>Declaring a yard stop.</summary>
	Yard,

	/// <summary>Declaring personal use.</summary>
	PersonalUse,

	/// <summary>Ending the day.</summary>
	EndDay,
}
