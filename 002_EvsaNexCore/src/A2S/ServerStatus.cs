namespace EvsaNex.Core.A2S;

/// <summary>
/// Everything the dot needs to know about one configured server, gathered in one go. Exactly what ATS
/// itself shows in the server browser, which is how a player usually checks whether to bother
/// connecting.
/// </summary>
/// <param name="IsOnline">The server answered.</param>
/// <param name="Info">Name, map, players, version. Absent when the server did not answer.</param>
/// <param name="Mods">The DLC sold as add-ons, in load order. Empty while <paramref name="IsOnline"/>
/// is <c>true</c> is the normal case.</param>
/// <param name="Players">Roster order. Empty when the server hides it.</param>
/// <param name="LiveSearchId">The companion site search id - SteamID64 and virtual port. Absent when
/// the server gave no SteamID64, or it is offline.</param>
/// <param name="RoundTrip">How long the A2S_INFO exchange took.</param>
/// <param name="Failure">Why the server could not be read; <c>None</c> when it answered.</param>
public sealed record ServerStatus(
	bool IsOnline,
	A2sInfo? Info,
	IReadOnlyList<AtsServerMod> Mods,
	IReadOnlyList<A2sPlayer> Players,
	string? LiveSearchId,
	TimeSpan? RoundTrip,
	ServerFailure Failure)
{
	/// <summary>Offline: nothing known about the server but why it could not be read.</summary>
	public static ServerStatus Offline(ServerFailure failure) =>
		new(false, null, Array.Empty<AtsServerMod>(), Array.Empty<A2sPlayer>(), null, null, failure);
}
