namespace EvsaNex.Core.Community;

/// <summary>The stable codes the API returns as <c>reason</c> on a 403.</summary>
public static class AccessReasons
{
	/// <summary>Removed from this driver's own account by a staff review.</summary>
	public const string Banned = "access_banned";

	/// <summary>A local profile with no stored acceptance of the current terms.</summary>
	public const string TermsRequired = "access_terms_required";

	/// <summary>The version in the record is not the one the API serves today.</summary>
	public const string TermsOutdated = "access_terms_outdated";

	/// <summary>The Steam to Discord bridge has not been completed for this driver's own account.</summary>
	public const string DiscordRequired = "access_discord_required";

	/// <summary>Open is restricted to holders of the driver role, and the account is absent from that role now.</summary>
	public const string RoleRequired = "access_role_required";

	/// <summary>
	/// Open is restricted to driver role holders but the API could not read their roles just now.
	/// </summary>
	public const string RoleUnverified = "access_role_unverified";

	/// <summary>No local Steam session.</summary>
	public const string SignInRequired = "access_sign_in_required";

	/// <summary>No grant yet, or the grant expired: the authorization flow has to run again.</summary>
	public const string GrantRequired = "access_grant_required";

	/// <summary>A grant was presented but is no longer accepted.</summary>
	public const string GrantInvalid = "access_grant_invalid";

	/// <summary>The file changed while the request was being finished: revalidate before sending again.</summary>
	public const string FileChanged = "file_changed";
}
