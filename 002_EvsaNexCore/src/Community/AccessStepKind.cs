namespace EvsaNex.Core.Community;

/// <summary>The four gates between "signed" and an authorized read, in order - the server's own order.</summary>
public enum AccessStepKind
{
	/// <summary>The direct Steam proof to the local ATS client.</summary>
	Steam,

	/// <summary>The website account's completed Steam to Discord bridge.</summary>
	Discord,

	/// <summary>Guild roles read now, when a role is required.</summary>
	Role,

	/// <summary>The versioned acceptance recorded on the account and this device.</summary>
	Terms,
}
