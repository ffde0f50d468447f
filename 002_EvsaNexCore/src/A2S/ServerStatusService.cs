using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Settings;

namespace EvsaNex.Core.A2S;

/// <summary>
/// Everything the dot needs about one configured server, gathered in one go: the A2S_INFO name, vitals,
/// mods and player count, the optional A2S_RULES mod list and the optional A2S_PLAYER roster.
///
/// Transport-independent, as for the mod watch: it receives a factory rather than opening the
/// socket itself, which is what lets the tests exchange snapshots without the network.
/// </summary>
public sealed class ServerStatusService
{
	private readonly A2sClient client;
	private readonly A2sTransportFactory connect;
	private readonly ILog? log;

	public ServerStatusService(A2sClient client, A2sTransportFactory connect, ILog? log = null)
	{
		this.client = client;
		this.connect = connect;
		this.log = log;
	}

	/// <summary>One server, for the configuration screen.</summary>
	public async Task<ServerStatus> QueryAsync(ServerEntry server, CancellationToken cancellation)
	{
		var host = server.Host;
		// With no host there is nothing to connect to, so no transport is opened at all.
		if (host is null)
		{
			return ServerStatus.Offline(ServerFailure.NotWatched);
		}

		try
		{
			// A failing connect is caught by the same handlers as a failing query, so a missing
			// host and a silent server both come back as an offline status.
			var transport = await connect(host, server.QueryPort, cancellation).ConfigureAwait(false);
			try
			{
				var watch = Stopwatch.StartNew();
				var info = await client.QueryInfoAsync(transport, cancellation).ConfigureAwait(false);
				// The round trip covers only the INFO exchange; the optional RULES and PLAYER
				// queries that follow are not timed.
				var echo = watch.Elapsed;

				// RULES is optional. A server that honours A2S_INFO but does not translate rules is
				// normal, and the absence of mods is already the normal case. What fails is left out,
				// not the whole answer.
				var mods = await TryAsync(async () =>
				{
					var rules = await client.QueryRulesAsync(transport, cancellation).ConfigureAwait(false);
					return AtsServerRules.ParseMods(rules);
				}, cancellation).ConfigureAwait(false);

				// PLAYER is refused more often than answered: it carries player names.
				var players = await TryAsync(() => client.QueryPlayersAsync(transport, cancellation), cancellation)
					.ConfigureAwait(false);

				return new ServerStatus(
					true,
					info,
					mods,
					players,
					BuildSearchId(info, server),
					echo,
					ServerFailure.None);
			}
			finally
			{
				// The transport is released on every path, including the failures caught below, so
				// each query opens and closes its own.
				transport?.Dispose();
			}
		}
		catch (TimeoutException)
		{
			// The packet vanishes without a trace or is undeliverable, and the deadline expires like
			// for any silent server.
			return ServerStatus.Offline(Unreached(host, ServerFailure.NoAnswer));
		}
		catch (SocketException exception)
		{
			// The name itself does not resolve (workgroup setup, offline), or the resolver could not
			// be reached to say so.
			var absent = exception.SocketErrorCode is SocketError.HostNotFound
				or SocketError.TryAgain
				or SocketError.NoData;
			// HostNotFound, TryAgain and NoData all mean the name was not resolved; any other
			// socket error reads as no answer.
			return ServerStatus.Offline(Unreached(host, absent ? ServerFailure.HostNotFound : ServerFailure.NoAnswer));
		}
		catch (A2sProtocolException)
		{
			return ServerStatus.Offline(ServerFailure.InvalidReply);
		}
		catch (Exception exception) when (IsUnexpectedReply(exception, cancellation))
		{
			// A reply no code path meant to raise that was neither a timeout, a dead socket nor a
			// protocol break. It is logged and reported as an invalid reply rather than leaking out of
			// the poll; the next poll reconnects on its own.
			log?.Error($"Unexpected reply from the game server {host}:{server.QueryPort}", exception);
			return ServerStatus.Offline(ServerFailure.InvalidReply);
		}
	}

	/// <summary>
	/// Which exceptions count as a server gone strange rather than the process stopping. Cancellation
	/// is the caller asking us to stop, so the check is on the token itself rather than the type.
	/// </summary>
	private static bool IsUnexpectedReply(Exception exception, CancellationToken cancellation) =>
		exception is not OperationCanceledException || !cancellation.IsCancellationRequested;

	/// <summary>
	/// The id the site's live search reads straight from the address bar:
	/// <c>{SteamID64}/{virtual port}</c>. A server that answered without a SteamID64 gives no id.
	/// </summary>
	public static string? BuildSearchId(A2sInfo info, ServerEntry server)
	{
		// A SteamId of zero counts the same as none: either way the server gave nothing to build a
		// search id from.
		var steamId = info.SteamId ?? 0;
		if (steamId == 0)
		{
			return null;
		}

		// Invariant culture keeps the SteamID64 free of group separators, so 76561198000000000
		// with virtual port 27016 reads "76561198000000000/27016".
		return string.Create(CultureInfo.InvariantCulture, $"{steamId}/{server.QueryVirtualPort}");
	}

	/// <summary>
	/// What a connection that reached nothing says. A private address is not watched, so it reads as
	/// such rather than as a failure.
	/// </summary>
	private static ServerFailure Unreached(string host, ServerFailure failure) =>
		IsPrivateAddress(host) ? ServerFailure.NotWatched : failure;

	/// <summary>
	/// A literal address reserved for private or link-local use: our own network, not the Internet.
	/// The three RFC 1918 blocks, IPv4 link-local, CGNAT (RFC 6598), and IPv6 link-local (fe80::/10),
	/// unique local (fc00::/7) and site-local (fec0::/10, deprecated but still filtered). A name is
	/// never treated as private, so only a literal qualifies.
	/// </summary>
	public static bool IsPrivateAddress(string host)
	{
		if (!IPAddress.TryParse(host, out var address))
		{
			return false;
		}

		// ::ffff:a.b.c.d is the same endpoint as the IPv4 address: judge the one being reached.
		if (address.IsIPv4MappedToIPv6)
		{
			// Without this an IPv4-mapped address would take the IPv6 branch below and never match
			// the IPv4 blocks.
			address = address.MapToIPv4();
		}

		if (address.AddressFamily == AddressFamily.InterNetworkV6)
		{
			return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6UniqueLocal;
		}

		var octets = address.GetAddressBytes();
		return octets[0] == 10
			|| (octets[0] == 172 && octets[1] is >= 16 and <= 31)
			|| (octets[0] == 192 && octets[1] == 168)
			|| (octets[0] == 169 && octets[1] == 254)
			|| (octets[0] == 100 && octets[1] is >= 64 and <= 127);
	}

	/// <summary>
	/// The optional questions, where silence and outage both reduce to "send nothing" and empty is
	/// already the normal answer. Cancellation still propagates.
	/// </summary>
	private async Task<IReadOnlyList<T>> TryAsync<T>(Func<Task<IReadOnlyList<T>>> query, CancellationToken cancellation)
	{
		try
		{
			return await query().ConfigureAwait(false);
		}
		catch (Exception exception) when (exception is TimeoutException or SocketException or A2sProtocolException)
		{
			// These three are the ordinary ways an optional query goes unanswered, so they leave
			// the list empty without being logged.
			return Array.Empty<T>();
		}
		catch (Exception exception) when (IsUnexpectedReply(exception, cancellation))
		{
			// The mods and players lists are optional pieces of the same question: one that fell over
			// leaves the header - name, map, players, version - standing alone, rather than losing all
			// three to an answer the server gave.
			log?.Error("Unexpected A2S_RULES or A2S_PLAYER reply, left out", exception);
			return Array.Empty<T>();
		}
	}
}
