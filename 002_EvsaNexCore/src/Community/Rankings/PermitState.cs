namespace EvsaNex.Core.Community.Rankings;

/// <summary>A driver's permit as the rankings show it.</summary>
public enum PermitState
{
	/// <summary>No permit known.</summary>
	None,

	/// <summary>The permit is valid.</summary>
	Valid,

	/// <summary>The permit is suspended.</summary>
	Suspended,
}
