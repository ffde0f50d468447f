/*
 * Queries a game server over an IA2sTransport for info, rules or players. All three go through
 * ExchangeAsync, which sends a request and, while the reply is a challenge, rebuilds the request
 * with that challenge and sends again. Each send goes through SendAndReceiveAsync, which resends
 * the same bytes after a timeout. ReceiveWholeReplyAsync then gathers one reply, which may be
 * split across datagrams, under a single timeout.
 */
namespace EvsaNex.Core.A2S;

/// <summary>
/// Challenge numbers looped, not recursed, and capped: a server that keeps asking
/// for another challenge round ends in an error rather than an endless exchange.
/// </summary>
public sealed class A2sClient
{
    private readonly TimeSpan _receiveTimeout;
    private readonly int _attempts;
    /// <summary>
    /// With rounds 0 through 3, up to four requests go out per query; a fourth challenge reply ends
    /// in A2sProtocolException.
    /// </summary>
    private const int MaxChallengeRounds = 3;

    public A2sClient(TimeSpan receiveTimeout, int attempts = 2)
    {
        _receiveTimeout = receiveTimeout;
        // Counts sends of one request, the first included: at 2, a request goes out at most twice
        // before the TimeoutException escapes, and any value below 2 means a single send.
        _attempts = attempts;
    }

    public async Task<A2sInfo> QueryInfoAsync(IA2sTransport transport, CancellationToken cancellation)
    {
        var reply = await ExchangeAsync(transport, A2sProtocol.BuildInfoRequest, 0x49, cancellation)
            .ConfigureAwait(false);
        return A2sProtocol.ParseInfo(reply);
    }

    public async Task<IReadOnlyList<A2sRule>> QueryRulesAsync(IA2sTransport transport, CancellationToken cancellation)
    {
        // Before any challenge has arrived, the request is built with -1.
        var reply = await ExchangeAsync(transport, challenge => A2sProtocol.BuildRulesRequest(challenge ?? -1), 0x45, cancellation)
            .ConfigureAwait(false);
        return A2sProtocol.ParseRules(reply);
    }

    public async Task<IReadOnlyList<A2sPlayer>> QueryPlayersAsync(IA2sTransport transport, CancellationToken cancellation)
    {
        var reply = await ExchangeAsync(transport, challenge => A2sProtocol.BuildPlayersRequest(challenge ?? -1), 0x44, cancellation)
            .ConfigureAwait(false);
        return A2sProtocol.ParsePlayers(reply);
    }

    private async Task<byte[]> ExchangeAsync(
        IA2sTransport transport,
        Func<int?, byte[]> buildRequest,
        byte expectedType,
        CancellationToken cancellation)
    {
        // Stays null until the server answers with a challenge; each later request is rebuilt with
        // the latest one.
        int? challenge = null;

        for (var round = 0; round <= MaxChallengeRounds; round++)
        {
            var reply = await SendAndReceiveAsync(transport, buildRequest(challenge), cancellation).ConfigureAwait(false);
            var type = A2sProtocol.ReadMessageType(reply);

            if (type == expectedType)
            {
                return reply;
            }

            // Any other reply type ends the query at once, with no retry.
            if (type != 0x41)
            {
                throw new A2sProtocolException($"Unexpected reply type 0x{type:X2}.");
            }

            challenge = A2sProtocol.ReadChallenge(reply);
        }

        throw new A2sProtocolException("The server keeps sending challenges.");
    }

    private async Task<byte[]> SendAndReceiveAsync(IA2sTransport transport, byte[] request, CancellationToken cancellation)
    {
        var attempt = 1;
        while (true)
        {
            // Each attempt resends the identical bytes, challenge included.
            await transport.SendAsync(request, cancellation).ConfigureAwait(false);
            try
            {
                return await ReceiveWholeReplyAsync(transport, cancellation).ConfigureAwait(false);
            }
            catch (TimeoutException) when (attempt < _attempts)
            {
                // UDP is lossy, and one repeat of a read-only query is cheap.
                attempt++;
            }
        }
    }

    /// <summary>
    /// The timeout lives here rather than on the socket, so it can cover a split reply
    /// assembled from several datagrams and still mean what it says.
    /// </summary>
    private async Task<byte[]> ReceiveWholeReplyAsync(IA2sTransport transport, CancellationToken cancellation)
    {
        // Linked so that caller cancellation still ends the wait; the catch below uses the
        // caller's token to tell a real cancellation, which passes through, from the timeout.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        timeout.CancelAfter(_receiveTimeout);

        // A fresh assembler per attempt keeps fragments from a timed-out attempt out of the next
        // reply.
        var assembler = new A2sSplitAssembler();
        try
        {
            while (true)
            {
                var datagram = await transport.ReceiveAsync(timeout.Token).ConfigureAwait(false);
                if (!A2sProtocol.IsSplit(datagram))
                {
                    return datagram;
                }

                var whole = assembler.Add(datagram);
                if (whole is not null)
                {
                    return whole;
                }
            }
        }
        catch (OperationCanceledException) when (!cancellation.IsCancellationRequested)
        {
            // Recast as TimeoutException so that the retry filter in SendAndReceiveAsync catches
            // it.
            throw new TimeoutException("The server did not answer in time.");
        }
    }
}
