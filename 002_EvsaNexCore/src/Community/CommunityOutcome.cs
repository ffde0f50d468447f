namespace EvsaNex.Core.Community;

/// <summary>
/// A community request's result, separated from the strings around it: the API's states, which the
/// client turns into what the player reads on the box. The same answer comes out the same every time.
/// </summary>
public enum CommunityOutcome
{
	/// <summary>It worked: nothing here to say.</summary>
	Ok,

	/// <summary>The server did not answer: move on, driving is not blocked by it.</summary>
	Offline,

	/// <summary>No signed-in account.</summary>
	SignedOut,

	/// <summary>The API refused.</summary>
	Refused,

	/// <summary>Too many requests in a short time.</summary>
	TooFast,

	/// <summary>Anything the API could not say and the app cannot either.</summary>
	ServerError,
}
