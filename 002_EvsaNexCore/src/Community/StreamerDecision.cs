namespace EvsaNex.Core.Community;

/// <summary>What the staff console asks for, without the app transporting an open string.</summary>
public enum StreamerDecision
{
	/// <summary>Accept the application.</summary>
	Approve,

	/// <summary>Accept the application, in game as well.</summary>
	ApproveInGame,

	/// <summary>Decline, with a reason the applicant reads.</summary>
	Decline,

	/// <summary>End an accepted contract.</summary>
	RemoveFromProgram,

	/// <summary>The same removal, in game as well.</summary>
	RemoveInGame,
}
