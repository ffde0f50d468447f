namespace EvsaNex.Core.Community;

/// <summary>The four states the site gives a streamer application.</summary>
public static class StaffStreamerStatus
{
	/// <summary>Waiting for a verdict.</summary>
	public const string Pending = "pending";

	/// <summary>Accepted.</summary>
	public const string Approved = "approved";

	/// <summary>Turned down, with a reason the applicant can read.</summary>
	public const string Declined = "declined";

	/// <summary>The applicant's own doing.</summary>
	public const string Withdrawn = "withdrawn";
}
