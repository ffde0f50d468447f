namespace EvsaNex.Core.Community;

/// <summary>
/// How loading community content came out.
/// </summary>
public enum CommunityContentOutcome
{
	/// <summary>Loaded.</summary>
	Loaded,

	/// <summary>The host could not be reached.</summary>
	Unreachable,

	/// <summary>A precondition failed before anything changed. The host may have answered a refusal meanwhile.</summary>
	Refused,

	/// <summary>Committed, then put back by a failed save.</summary>
	RolledBack,
}
