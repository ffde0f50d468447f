using System.Buffers.Binary;
using System.Text;

namespace EvsaNex.Core.A2S;

/// <summary>
/// Encoding and decoding of the Source server-query protocol: the requests for
/// info, rules and players, the challenge round that guards rules and players,
/// and the single-packet replies.
///
/// The type codes are published by Valve:
/// https://developer.valvesoftware.com/wiki/Server_queries
/// </summary>
public static class A2sProtocol
{
    public const byte InfoRequest = (byte)'T';
    public const byte RulesRequest = (byte)'V';
    public const byte ChallengeResponse = (byte)'A';
    public const byte InfoResponse = (byte)'I';
    public const byte RulesResponse = (byte)'E';
    public const byte PlayersRequest = (byte)'U';
    public const byte PlayersResponse = (byte)'D';

    /// <summary>
    /// The challenge to put on a rules or players request when nothing is known
    /// yet. The server then answers with a challenge that names the number it
    /// wants back.
    /// </summary>
    public const int RequestChallenge = -1;

    private const string InfoPayload = "Source Engine Query";
    private const byte ExtraPort = 0x80;
    private const byte ExtraSteamId = 0x10;
    private const byte ExtraSourceTv = 0x40;
    private const byte ExtraKeywords = 0x20;
    private const byte ExtraGameId = 0x01;

    internal const int SinglePacketHeader = -1;
    internal const int SplitPacketHeader = -2;

    /// <summary>
    /// Builds an info request, with the challenge appended after the payload
    /// when one is given.
    /// </summary>
    public static byte[] BuildInfoRequest(int? challenge = null)
    {
        var payload = Encoding.ASCII.GetBytes(InfoPayload);
        // Header, type byte, payload, its zero terminator, then four bytes of challenge when
        // given. Without a challenge that is 4 + 1 + 19 + 1 = 25 bytes.
        var length = 4 + 1 + payload.Length + 1 + (challenge is null ? 0 : 4);
        var packet = new byte[length];

        BinaryPrimitives.WriteInt32LittleEndian(packet, SinglePacketHeader);
        packet[4] = InfoRequest;
        payload.CopyTo(packet, 5);
        // Trailing string terminator.
        int at = 5 + payload.Length + 1;

        // The array starts zeroed, so the terminator before the challenge is already in place.
        if (challenge is { } value)
            BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(at), value);

        return packet;
    }

    public static byte[] BuildRulesRequest(int challenge = RequestChallenge) => BuildChallengedRequest(RulesRequest, challenge);

    public static byte[] BuildPlayersRequest(int challenge = RequestChallenge) => BuildChallengedRequest(PlayersRequest, challenge);

    private static byte[] BuildChallengedRequest(byte type, int challenge)
    {
        // Header (4), type byte (1) and challenge (4). Every rules or players request is exactly
        // this size.
        var packet = new byte[9];

        BinaryPrimitives.WriteInt32LittleEndian(packet, SinglePacketHeader);
        packet[4] = type;
        BinaryPrimitives.WriteInt32LittleEndian(packet.AsSpan(5), challenge);

        return packet;
    }

    /// <summary>
    /// Reads a players reply: one entry per connected player, each a name, a
    /// score and the time on.
    /// </summary>
    public static IReadOnlyList<A2sPlayer> ParsePlayers(ReadOnlySpan<byte> packet)
    {
        if (ReadMessageType(packet) != PlayersResponse)
            throw new A2sProtocolException("The reply is not an A2S_PLAYER response.");

        var reader = new PacketReader(packet[5..]);

        if (reader.IsAtEnd)
            throw new A2sProtocolException("The player reply is empty.");

        // A single byte, so a reply lists at most 255 players. The list capacity stays small
        // whatever the datagram says.
        byte count = reader.ReadByte();
        var players = new List<A2sPlayer>(count);

        // Each entry is at least an index byte, a string terminator, four bytes
        // of score and four of time. A count that runs past the datagram stops
        // here rather than fabricating the rest.
        while (players.Count < count && reader.Remaining >= 1 + 1 + 4 + 4)
        {
            // The per-entry index byte is read past and not kept.
            reader.ReadByte();

            // A name with no terminator, or too few bytes left for score and time, ends the list
            // with the entries read so far.
            if (!reader.TryReadTerminated(out var name) || reader.Remaining < 8)
                break;

            int score = reader.ReadInt32();
            float seconds = reader.ReadSingle();

            // Times that are not finite or not positive count as zero; long ones are capped at a year.
            var time = float.IsFinite(seconds) && seconds > 0f
                ? TimeSpan.FromSeconds(Math.Min(seconds, TimeSpan.FromDays(365).TotalSeconds))
                : TimeSpan.Zero;

            players.Add(new A2sPlayer(Encoding.UTF8.GetString(name), score, time));
        }

        return players;
    }

    /// <summary>
    /// Whether the datagram is one of several and must be joined to the rest
    /// before it can be read (see <see cref="A2sSplitAssembler"/>).
    /// </summary>
    public static bool IsSplit(ReadOnlySpan<byte> packet) => packet.Length >= 4 && BinaryPrimitives.ReadInt32LittleEndian(packet) == SplitPacketHeader;

    /// <summary>
    /// The type byte of a single-packet reply, which tells a challenge apart
    /// from an actual reply.
    /// </summary>
    public static byte ReadMessageType(ReadOnlySpan<byte> packet)
    {
        // Every single-packet reply starts with the -1 header and then a type byte, so at least 5
        // bytes are needed.
        if (packet.Length < 5 || BinaryPrimitives.ReadInt32LittleEndian(packet) != SinglePacketHeader)
            throw new A2sProtocolException("The reply is not a server-query packet.");

        return packet[4];
    }

    /// <summary>
    /// The number a challenge hands back to a rules or players request.
    /// </summary>
    public static int ReadChallenge(ReadOnlySpan<byte> packet)
    {
        // The type check runs first, so a short non-challenge reply reports the wrong type rather
        // than being too short.
        if (ReadMessageType(packet) != ChallengeResponse || packet.Length < 5 + 4)
            throw new A2sProtocolException("The reply is not a challenge.");

        return BinaryPrimitives.ReadInt32LittleEndian(packet[5..]);
    }

    public static A2sInfo ParseInfo(ReadOnlySpan<byte> packet)
    {
        if (ReadMessageType(packet) != InfoResponse)
            throw new A2sProtocolException("The reply is not an A2S_INFO response.");

        // Unlike the player reply, every fixed field here is required. A reply cut short throws
        // from the reader instead of returning partial data.
        var reader = new PacketReader(packet[5..]);

        byte protocol = reader.ReadByte();
        string name = reader.ReadString();
        string map = reader.ReadString();
        string folder = reader.ReadString();
        string game = reader.ReadString();
        // The application id is not kept.
        reader.ReadUInt16();
        // Player, max and bot counts are one byte each, so each lies in 0..255.
        int players = reader.ReadByte();
        int maxPlayers = reader.ReadByte();
        int bots = reader.ReadByte();
        char serverType = (char)reader.ReadByte();
        char environment = (char)reader.ReadByte();
        // Only the value 1 counts as set. Any other byte reads as false.
        bool passworded = reader.ReadByte() == 1;
        bool secure = reader.ReadByte() == 1;
        string version = reader.ReadString();

        int? port = null;
        ulong? steamId = null;
        string? keywords = null;
        ulong? gameId = null;

        // The trailing fields are optional: a server states which ones follow.
        if (!reader.IsAtEnd)
        {
            // The optional fields must be read in the order below, whatever the bit values are.
            // Each one moves the reader past the bytes of the field before it.
            byte flags = reader.ReadByte();

            if ((flags & ExtraPort) != 0)
                port = reader.ReadUInt16();

            if ((flags & ExtraSteamId) != 0)
                steamId = reader.ReadUInt64();

            if ((flags & ExtraSourceTv) != 0)
            {
                // The SourceTV port and name are skipped.
                reader.ReadUInt16();
                reader.ReadString();
            }

            if ((flags & ExtraKeywords) != 0)
                keywords = reader.ReadString();

            if ((flags & ExtraGameId) != 0)
                gameId = reader.ReadUInt64();
        }

        return new A2sInfo(
            protocol, name, map, folder, game,
            players, maxPlayers, bots, serverType, environment,
            passworded, secure, version, port, steamId, keywords, gameId);
    }

    public static IReadOnlyList<A2sRule> ParseRules(ReadOnlySpan<byte> packet)
    {
        if (ReadMessageType(packet) != RulesResponse)
            throw new A2sProtocolException("The reply is not an A2S_RULES response.");

        var reader = new PacketReader(packet[5..]);
        // The count is only an upper bound. Reading stops early at the first name or value with no
        // terminator.
        ushort count = reader.ReadUInt16();
        var rules = new List<A2sRule>(count);

        while (rules.Count < count && reader.TryReadTerminated(out var name) && reader.TryReadTerminated(out var value))
            rules.Add(new A2sRule(Encoding.UTF8.GetString(name), value.ToArray()));

        return rules;
    }

    /// <summary>
    /// Forward reader over one datagram. Ref struct: it keeps a span of the
    /// receive buffer.
    /// </summary>
    private ref struct PacketReader
    {
        private ReadOnlySpan<byte> _rest;

        public PacketReader(ReadOnlySpan<byte> data) => _rest = data;

        public readonly bool IsAtEnd => _rest.IsEmpty;

        public byte ReadByte() => Take(1)[0];

        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public ulong ReadUInt64() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));

        public readonly int Remaining => _rest.Length;

        public string ReadString()
        {
            if (!TryReadTerminated(out var bytes))
                throw new A2sProtocolException("The reply ends in the middle of a string.");

            return Encoding.UTF8.GetString(bytes);
        }

        public bool TryReadTerminated(out ReadOnlySpan<byte> bytes)
        {
            // Without a terminator the reader is not advanced, so a failed read leaves the
            // position as it was.
            int terminator = _rest.IndexOf((byte)0);

            if (terminator < 0)
            {
                bytes = default;
                return false;
            }

            bytes = _rest[..terminator];
            _rest = _rest[(terminator + 1)..];
            return true;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            // On a short read the reader throws before taking anything, so the position is
            // unchanged.
            if (_rest.Length < count)
                throw new A2sProtocolException("The reply is shorter than expected.");

            var taken = _rest[..count];
            _rest = _rest[count..];
            return taken;
        }
    }
}
