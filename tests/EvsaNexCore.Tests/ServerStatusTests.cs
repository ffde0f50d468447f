using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Tests;

public sealed class ServerStatusTests
{
    private const int Challenge = 0x1234ABCD;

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

    private static ServerEntry Entry(int port) => new("Serveur 1", "127.0.0.1", port, "", 27016, "", 64, "");

    // A game server that asks every request for its challenge first, and splits its roster in two.
    private static byte[][] Answer(byte[] request)
    {
        var challenged = request.Length >= 9 && BinaryPrimitives.ReadInt32LittleEndian(request.AsSpan(request.Length - 4)) == Challenge;
        if (!challenged)
            return [Reply('A', Int(Challenge))];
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
        return [Part(1, reply[half..]), Part(0, reply[..half])];
    }

    private static byte[] Reply(char type, byte[] body) => [0xFF, 0xFF, 0xFF, 0xFF, (byte)type, .. body];

    private static byte[] Text(string text) => [.. Encoding.UTF8.GetBytes(text), 0];

    private static byte[] Int(int value) => BitConverter.GetBytes(value);

    private static byte[] Long(ulong value) => BitConverter.GetBytes(value);

    private static byte[] Single(float value) => BitConverter.GetBytes(value);

    private sealed class A2sResponder : IDisposable
    {
        private readonly UdpClient _socket = new(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly CancellationTokenSource _stop = new();

        public A2sResponder(Func<byte[], byte[][]> answer)
        {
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
            _stop.Cancel();
            _socket.Dispose();
        }
    }
}
