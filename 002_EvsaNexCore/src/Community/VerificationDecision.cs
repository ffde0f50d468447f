namespace EvsaNex.Core.Community;

/// <summary>What the staff console asks of a bridge record, without the app transporting an open string.</summary>
public enum VerificationDecision
{
	/// <summary>Confirm the bridge.</summary>
	Validate,

	/// <summary>Revoke the bridge.</summary>
	Remove,
}
