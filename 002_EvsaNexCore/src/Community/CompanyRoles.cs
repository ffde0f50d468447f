namespace EvsaNex.Core.Community;

/// <summary>
/// The roles one company can hold, named in one place.
/// </summary>
public static class CompanyRoles
{
	/// <summary>Founded the company.</summary>
	public const string Manager = "manager";

	/// <summary>Second in the company; cannot remove the manager.</summary>
	public const string Deputy = "deputy";

	/// <summary>Drives and answers the roll.</summary>
	public const string Driver = "driver";
}
