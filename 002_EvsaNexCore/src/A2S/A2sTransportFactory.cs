namespace EvsaNex.Core.A2S;

/// <summary>Opens a transport to one server's query port.</summary>
public delegate Task<IA2sTransport> A2sTransportFactory(string host, int port, CancellationToken cancellation);
