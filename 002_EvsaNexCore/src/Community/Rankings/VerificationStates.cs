namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// The wire's own spellings for a driver's verification answer.
/// </summary>
public static class VerificationStates
{
	/// <summary>Never asked, or the server forgot the account's answer: no mark.</summary>
	public const string Unanswered = "unanswered";

	/// <summary>Verified.</summary>
	public const string Verified = "verified";

	/// <summary>Not verified.</summary>
	public const string Unverified = "unverified";

	/// <summary>This machine is not making the claim any more.</summary>
	public const string Lost = "lost";
}
