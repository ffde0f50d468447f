/*
 * Tests A2S server queries over UDP against a local responder, and the provider that prefers
 * recent cards from the community API and otherwise queries servers directly. The service sends
 * each request, resends it with the challenge it is given, reassembles split replies, and reports
 * a failure value instead of throwing. The provider makes one API call per query and matches each
 * manifest entry to a card. A loopback HTTP server serves the API replies, and unused ports give
 * servers that never answer.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Api;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class ServerStatusTests
{
    /// <summary>
    /// The responder keeps asking for this value until a request ends with it.
    /// </summary>
    private const int Challenge = 0x1234ABCD;

    /// <summary>
    /// One attempt with a two-second timeout keeps failing cases short; the transport factory opens
    /// a real UDP socket to each host and port.
    /// </summary>
    private static readonly ServerStatusService Service = new(
        new A2sClient(TimeSpan.FromSeconds(2), attempts: 1),
        async (host, port, cancellation) => await UdpA2sTransport.ConnectAsync(host, port, cancellation));

    [Fact]
    public async Task ServerStatusService_reads_name_map_and_players_through_the_challenge_handshake()
    {
        using var responder = new A2sResponder(Answer);

        var status = await Service.QueryAsync(Entry(responder.Port), CancellationToken.None);

        Assert.Equal(ServerFailure.None, status.Failure);
        Assert.Equal(("Convoi du Nord #1", "usa", 2, 64), (status.Info!.Name, status.Info.Map, status.Info.Players, status.Info.MaxPlayers));
        Assert.Equal(["Jean", "Zoé"], status.Players.Select(player => player.Name));
        Assert.Equal(TimeSpan.FromSeconds(90), status.Players[1].Duration);
        // The search id joins the 64-bit id from the info reply with the entry's 27016 port.
        Assert.Equal("76561198000000000/27016", status.LiveSearchId);
        Assert.Empty(status.Mods);
    }

    [Theory]
    [InlineData("silent", ServerFailure.NoAnswer)]
    [InlineData("garbage", ServerFailure.InvalidReply)]
    [InlineData("endless challenges", ServerFailure.InvalidReply)]
    [InlineData("cut info", ServerFailure.InvalidReply)]
    public async Task ServerStatusService_ends_a_failed_query_in_its_failure_value(string behaviour, ServerFailure failure)
    {
        // "silent" sends nothing, and "garbage" sends six bytes without the reply header. "endless
        // challenges" answers even challenged requests with a challenge, so the client gives up.
        // "cut info" challenges the 25-byte first info request, then sends only the first 12 bytes
        // of the real info reply.
        using var responder = new A2sResponder(request => behaviour switch
        {
            "silent" => [],
            "garbage" => [[1, 2, 3, 4, 5, 6]],
            "endless challenges" => [Reply('A', Int(Challenge))],
            _ => request.Length == 25 ? [Reply('A', Int(Challenge))] : [Answer(request)[0][..12]],
        });

        var status = await Service.QueryAsync(Entry(responder.Port), CancellationToken.None);

        Assert.Equal((false, failure), (status.IsOnline, status.Failure));
    }

    [Fact]
    public async Task ServerStatusService_keeps_the_info_when_the_roster_is_refused()
    {
        // Requests whose type byte is 'U' go unanswered, so only the roster query times out.
        using var responder = new A2sResponder(request => request[4] == 'U' ? [] : Answer(request));

        var status = await Service.QueryAsync(Entry(responder.Port), CancellationToken.None);

        Assert.True(status.IsOnline);
        Assert.Empty(status.Players);
    }

    [Theory]
    [InlineData("10.0.0.5", true)]
    [InlineData("172.32.0.1", false)]
    [InlineData("100.64.0.1", true)]
    [InlineData("100.128.0.1", false)]
    [InlineData("::ffff:192.168.1.20", true)]
    [InlineData("fe80::1", true)]
    [InlineData("2001:db8::1", false)]
    [InlineData("127.0.0.1", false)]
    [InlineData("serveur.local", false)]
    public void ServerStatusService_tells_a_private_address(string host, bool isPrivate)
    {
        Assert.Equal(isPrivate, ServerStatusService.IsPrivateAddress(host));
    }

    [Fact]
    public async Task ServerStatusProvider_takes_fresh_cards_from_the_api_and_asks_the_stale_ones_directly()
    {
        using var responder = new A2sResponder(Answer);
        using var api = new LoopbackHttpServer();
        using var http = new HttpClient();
        var now = DateTimeOffset.UtcNow;
        var silent = LoopbackHttpServer.FreeTcpPort();
        // s1 was checked 120 seconds ago and s2 121 seconds ago, so the freshness cut lies between
        // them. s1 points at a port nobody answers, so an online reading for it can only come from
        // the card.
        api.Serve("communaute/v1/status", $$"""{"generatedAt":"{{now:O}}","pollSeconds":30,"servers":[{{Card("s1", silent, now.AddSeconds(-120))}},{{Card("s2", responder.Port, now.AddSeconds(-121))}}]}""");
        var manifest = Manifest(Entry(silent), Entry(responder.Port)) with { ApiUrl = new Uri(api.BaseAddress, "communaute/") };

        var readings = await new ServerStatusProvider(new ApiStatusClient(http), Service).QueryAsync(manifest, CancellationToken.None);

        Assert.Equal(["/communaute/v1/status"], api.Requests);
        Assert.Equal((true, "s1", now.AddSeconds(-120)), (readings[0].IsFromApi, readings[0].ApiId, readings[0].CheckedAt));
        var card = readings[0].Status.Info!;
        Assert.Equal(("Carte API", "usa", 12), (card.Name, card.Map, card.Players));
        // History keeps a null player count as null.
        Assert.Equal([3, null], readings[0].History!);
        // A negative seconds value for a player becomes a zero duration.
        Assert.Equal(TimeSpan.Zero, Assert.Single(readings[0].Status.Players).Duration);
        // The stale card is still matched, so ApiId is set, but the reading comes from the direct
        // query and has no check time.
        Assert.Equal((false, "s2", null), (readings[1].IsFromApi, readings[1].ApiId, readings[1].CheckedAt));
        Assert.Equal("Convoi du Nord #1", readings[1].Status.Info!.Name);
    }

    [Theory]
    [InlineData(500, "{}")]
    [InlineData(200, "<html>")]
    [InlineData(200, "null")]
    [InlineData(200, "big")]
    [InlineData(200, "slow")]
    public async Task ServerStatusProvider_asks_the_servers_directly_when_the_api_cannot_answer(int status, string body)
    {
        using var responder = new A2sResponder(Answer);
        using var api = new LoopbackHttpServer();
        using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(300) };
        // Each case makes the API unusable: a 500 status, non-JSON, a JSON null, a body one byte
        // over 1 MiB, or a reply slower than the 300 ms client timeout.
        api.Serve("v1/status", body == "big" ? new string(' ', (1 << 20) + 1) + "{}" : body, status);
        if (body == "slow")
            api.Answer = _ => { Thread.Sleep(600); return (200, "{}"); };
        var client = new ApiStatusClient(http);

        // The client turns each such case into ApiUnavailableException, and the provider catches
        // it and queries the server directly, which answers online.
        await Assert.ThrowsAsync<ApiUnavailableException>(() => client.GetAsync(api.BaseAddress, CancellationToken.None));
        var reading = Assert.Single(await new ServerStatusProvider(client, Service).QueryAsync(
            Manifest(Entry(responder.Port)) with { ApiUrl = api.BaseAddress }, CancellationToken.None));

        Assert.Equal((false, true, null), (reading.IsFromApi, reading.Status.IsOnline, reading.ApiId));
    }

    [Theory]
    [InlineData(1, "127.0.0.1:27015 Serveur.Convoi.fr:27015", "serveur.convoi.FR:27015", "1")]
    [InlineData(2, "127.0.0.1:27015 127.0.0.1:27016", "127.0.0.1:27016", "1")]
    [InlineData(1, "10.0.0.9:27017", "serveur.convoi.fr:27015", "0")]
    [InlineData(2, "10.0.0.9:27017", "serveur.convoi.fr:27015", null)]
    [InlineData(1, "10.0.0.9:27017 10.0.0.9:27018", "serveur.convoi.fr:27015", null)]
    [InlineData(1, "", "serveur.convoi.fr:27015", null)]
    public void ServerStatusProvider_matches_a_card_by_host_and_port_or_one_to_one(int entries, string cards, string entry, string? id)
    {
        static (string Host, int Port) Split(string address) => (address.Split(':')[0], int.Parse(address.Split(':')[1]));
        var (host, port) = Split(entry);
        var wanted = new ServerEntry("Serveur", host, port, "", 0, "", 64, "");
        var manifest = Manifest([.. Enumerable.Repeat(wanted, entries)]);
        // Card ids are their positions, so the expected id names which card matched.
        var status = new ApiStatus(DateTimeOffset.UnixEpoch, 30, cards.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select((card, index) =>
            new ApiServer($"{index}", "", Split(card).Host, Split(card).Port, true, 0, 64, "", "", null, [], [], [])).ToList());

        // Cards match an entry by host, ignoring case, and by port. Failing that, a manifest with
        // one entry and exactly one card pairs them. Any other mix gives null, as does a missing
        // status.
        Assert.Equal(id, ServerStatusProvider.Find(manifest, wanted, status)?.Id);
        Assert.Null(ServerStatusProvider.Find(manifest, wanted, null));
    }

    private static CommunityManifest Manifest(params ServerEntry[] servers) =>
        new(1, "Convoi du Nord", null, new GameRequirements("1.53", 128), [], servers, []);

    private static string Card(string id, int port, DateTimeOffset checkedAt) => $$"""
        {"id":"{{id}}","name":"Carte API","host":"127.0.0.1","queryPort":{{port}},"online":true,"players":12,"maxPlayers":64,"map":"usa",
         "searchId":"x/1","checkedAt":"{{checkedAt:O}}","playerNames":[{"name":"Jean","seconds":-4}],"mods":[],
         "history":[{"at":"{{checkedAt:O}}","players":3},{"at":"{{checkedAt:O}}","players":null}]}
        """;

    /// <summary>
    /// The second port, 27016, is the one the search id uses.
    /// </summary>
    private static ServerEntry Entry(int port) => new("Serveur 1", "127.0.0.1", port, "", 27016, "", 64, "");

    // A game server that asks every request for its challenge first, and splits its roster in two.
    private static byte[][] Answer(byte[] request)
    {
        // A request counts as challenged when its last four bytes, read little-endian, equal
        // Challenge; nine bytes is the shortest request that holds the header, the type and a
        // challenge.
        var challenged = request.Length >= 9 && BinaryPrimitives.ReadInt32LittleEndian(request.AsSpan(request.Length - 4)) == Challenge;
        if (!challenged)
            return [Reply('A', Int(Challenge))];
        // 'T' gets the info reply and 'V' an empty rules reply. Anything else gets the two-player
        // roster with 30 and 90 second play times, sent in two parts.
        return (char)request[4] switch
        {
            'T' => [Reply('I', [17, .. Text("Convoi du Nord #1"), .. Text("usa"), .. Text("ats"), .. Text("American Truck Simulator"),
                0, 0, 2, 64, 0, (byte)'d', (byte)'w', 0, 0, .. Text("1.53"), 0x80 | 0x10, 0x87, 0x69, .. Long(76561198000000000)])],
            'V' => [Reply('E', [0, 0])],
            _ => Split(Reply('D', [2, 0, .. Text("Jean"), .. Int(10), .. Single(30f), 1, .. Text("Zoé"), .. Int(4), .. Single(90f)])),
        };
    }

    private static byte[][] Split(byte[] reply)
    {
        var half = reply.Length / 2;
        byte[] Part(byte index, byte[] body) => [.. Int(-2), .. Int(77), 2, index, 0xE0, 0x04, .. body];
        // Each half gets a split header carrying its index, and the second half goes out first, so
        // the client must reorder the parts by index.
        return [Part(1, reply[half..]), Part(0, reply[..half])];
    }

    /// <summary>
    /// Every reply starts with four 0xFF bytes and a type byte.
    /// </summary>
    private static byte[] Reply(char type, byte[] body) => [0xFF, 0xFF, 0xFF, 0xFF, (byte)type, .. body];

    private static byte[] Text(string text) => [.. Encoding.UTF8.GetBytes(text), 0];

    /// <summary>
    /// BitConverter writes in the machine's byte order, little-endian on the usual hosts, which the
    /// little-endian challenge check also assumes.
    /// </summary>
    private static byte[] Int(int value) => BitConverter.GetBytes(value);

    private static byte[] Long(ulong value) => BitConverter.GetBytes(value);

    private static byte[] Single(float value) => BitConverter.GetBytes(value);

    /// <summary>
    /// Binds a UDP socket to a loopback port chosen by the system. Each datagram received is passed
    /// to the answer function, and every datagram it returns is sent back to the sender, so an
    /// empty array means silence.
    /// </summary>
    private sealed class A2sResponder : IDisposable
    {
        private readonly UdpClient _socket = new(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly CancellationTokenSource _stop = new();

        public A2sResponder(Func<byte[], byte[][]> answer)
        {
            // The loop runs as a discarded task until Dispose cancels the token.
            _ = Task.Run(async () =>
            {
                while (!_stop.IsCancellationRequested)
                {
                    var received = await _socket.ReceiveAsync(_stop.Token);
                    foreach (var datagram in answer(received.Buffer))
                        await _socket.SendAsync(datagram, received.RemoteEndPoint, _stop.Token);
                }
            });
        }

        public int Port => ((IPEndPoint)_socket.Client.LocalEndPoint!).Port;

        public void Dispose()
        {
            // Cancelling first stops the loop from waiting for another datagram before the socket
            // closes.
            _stop.Cancel();
            _socket.Dispose();
        }
    }
}
