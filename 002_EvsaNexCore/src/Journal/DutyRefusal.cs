namespace EvsaNex.Core.Journal;

/// <summary>Why a reading cannot be used.</summary>
public enum DutyRefusal
{
	/// <summary>Usable.</summary>
	None,

	/// <summary>Too soon after the previous one.</summary>
	TooFast,

	/// <summary>No day was started.</summary>
	NoDay,

	/// <summary>The day is already under way.</summary>
	DayUnderWay,

	/// <summary>The vehicle is laden.</summary>
	Laden,

	/// <summary>Not possible now.</summary>
	NotNow,
}
