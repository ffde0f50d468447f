namespace EvsaNex.Core.Community;

/// <summary>
/// The figures the app and API agree on: company limits, the requalification clock, the account gates.
/// </summary>
public static class CommunityFacts
{
	/// <summary>Yourself plus two more.</summary>
	public const int CompanyMaxMembers = 3;

	/// <summary>Days before a pending invitation lapses.</summary>
	public const int CompanyInvitationDays = 7;

	/// <summary>Characters, counted the way the API counts them.</summary>
	public const int CompanyNameMinLength = 3;

	/// <summary>Characters, counted the way the API counts them.</summary>
	public const int CompanyNameMaxLength = 32;

	/// <summary>Shortest short name.</summary>
	public const int CompanyTagMinLength = 2;

	/// <summary>Longest short name.</summary>
	public const int CompanyTagMaxLength = 5;

	/// <summary>Days a streamer contract runs before its holder has to requalify.</summary>
	public const int StreamerContractDays = 30;

	/// <summary>Minutes a requested bridge code stays valid before it must be requested again.</summary>
	public const int LinkCodeMinutes = 10;

	/// <summary>Days a Discord account must be old before it can qualify a bridge.</summary>
	public const int NewAccountDays = 7;

	/// <summary>Days since the last name change before a Discord account qualifies a bridge.</summary>
	public const int NameStableDays = 7;

	/// <summary>Days a Discord account that failed a quality check must wait before another attempt with it.</summary>
	public const int DiscordReuseDays = 90;

	/// <summary>Discord account age a qualifying member needs.</summary>
	public const int DiscordAccountMinDays = 30;

	/// <summary>Discord membership age a qualifying member needs.</summary>
	public const int DiscordMemberMinDays = 7;

	/// <summary>Minutes a Steam browser sign-in stays open for the player to finish.</summary>
	public const int SteamSignInMinutes = 10;
}
