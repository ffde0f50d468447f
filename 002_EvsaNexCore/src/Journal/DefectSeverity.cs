namespace EvsaNex.Core.Journal;

/// <summary>
/// How a defect is classified in the log.
/// </summary>
public enum DefectSeverity
{
	/// <summary>Minor.</summary>
	Minor,

	/// <summary>Major.</summary>
	Major,
}
