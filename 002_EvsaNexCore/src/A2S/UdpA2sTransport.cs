using System.Net;
using System.Net.Sockets;

namespace EvsaNex.Core.A2S;

/// <summary>
/// A2S over the real network. Failure is an exception all the way up — there is no
/// packet to fabricate to record "could not reach it", and a fabricated zero-player
/// reading would be a lie told by the client itself.
/// </summary>
public sealed class UdpA2sTransport : IA2sTransport, IDisposable
{
    private readonly UdpClient _client;

    private UdpA2sTransport(UdpClient client)
    {
        _client = client;
    }

    /// <summary>Host may be an address or a name.</summary>
    public static async Task<UdpA2sTransport> ConnectAsync(string host, int port, CancellationToken cancellation)
    {
        IPAddress address;
        // A literal address skips DNS entirely, so a name-resolution failure can only come from a
        // hostname.
        if (!IPAddress.TryParse(host, out address!))
        {
            var addresses = await Dns.GetHostAddressesAsync(host, cancellation).ConfigureAwait(false);

            // A dual-stack name may resolve to an IPv6 address first, so IPv4 is
            // asked for explicitly.
            address = addresses.FirstOrDefault(candidate => candidate.AddressFamily == AddressFamily.InterNetwork)
                ?? addresses.FirstOrDefault()
                ?? throw new SocketException((int)SocketError.HostNotFound);
        }

        // The socket family follows the chosen address; a v4 socket cannot connect to a v6
        // address.
        var client = new UdpClient(address.AddressFamily);

        // UDP connect() sends nothing. It picks the interface for the socket, and
        // turns "server not running" into a fast SocketException rather than
        // silence until the timeout.
        client.Connect(address, port);
        return new UdpA2sTransport(client);
    }

    public async Task SendAsync(ReadOnlyMemory<byte> packet, CancellationToken cancellation)
    {
        // The transport is connected, so no endpoint is passed and the datagram goes to the
        // connected peer.
        await _client.SendAsync(packet, cancellation).ConfigureAwait(false);
    }

    public async Task<byte[]> ReceiveAsync(CancellationToken cancellation)
    {
        var result = await _client.ReceiveAsync(cancellation).ConfigureAwait(false);
        // Returns one datagram as received. Split replies are reassembled by the caller, not here.
        return result.Buffer;
    }

    public void Dispose()
    {
        _client.Dispose();
    }
}
