namespace EvsaNex.Core.A2S;

/// <summary>One open exchange with a server: packets out, datagrams back.</summary>
public interface IA2sTransport : IDisposable
{
	/// <summary>Sends one packet.</summary>
	Task SendAsync(ReadOnlyMemory<byte> packet, CancellationToken cancellation);

	/// <summary>Receives one datagram.</summary>
	Task<byte[]> ReceiveAsync(CancellationToken cancellation);
}
