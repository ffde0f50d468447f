namespace EvsaNex.Core.Community;

/// <summary>
/// The website's own addresses, named once. The site is the authority on its paths: anything the app
/// sends a browser to is one of these, never a string typed at the call site.
/// </summary>
public static class SiteLinks
{
	/// <summary>The site's hostname.</summary>
	public const string Host = "trucking-club.example";

	/// <summary>Its home page.</summary>
	public const string Home = "https://trucking-club.example/";

	/// <summary>The site's download path.</summary>
	public const string DownloadPath = "telecharger";

	/// <summary>What the app says about it, host and path.</summary>
	public const string DownloadText = Host + "/" + DownloadPath;

	/// <summary>Where rewards explain themselves.</summary>
	public const string RewardsPath = "recompenses/";

	/// <summary>And where that page's address is.</summary>
	public const string RewardsUrl = Home + RewardsPath;
}
