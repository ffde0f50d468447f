namespace EvsaNex.Core.Checks;

/// <summary>
/// How sure a reading is. Players run into these words in a bug report, so they do not change
/// between builds.
/// </summary>
public enum CheckStatus
{
	/// <summary>The test fragment is in the log.</summary>
	Ok,

	/// <summary>The test failed.</summary>
	Fail,

	/// <summary>Some lines are there but not others. The installation may be damaged.</summary>
	Warning,

	/// <summary>Nothing either way. The manual test said nothing.</summary>
	Info,
}
