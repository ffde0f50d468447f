namespace EvsaNex.Core.A2S;

/// <summary>Why a server could not be read.</summary>
public enum ServerFailure
{
	/// <summary>The server answered.</summary>
	None,

	/// <summary>No answer before the deadline, or the connection failed.</summary>
	NoAnswer,

	/// <summary>The host name does not resolve.</summary>
	HostNotFound,

	/// <summary>The server answered with something that is not a valid reply.</summary>
	InvalidReply,

	/// <summary>No host is configured, or the address is a private one.</summary>
	NotWatched,
}
