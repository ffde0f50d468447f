using System.Buffers.Binary;

namespace EvsaNex.Core.A2S;

/// <summary>
/// Reassembles a reply that the server sent in several datagrams. Each one says
/// which part it is and how many there are; they may arrive in any order.
///
/// The layout is described at
/// https://developer.valvesoftware.com/wiki/Server_queries .
/// </summary>
public sealed class A2sSplitAssembler
{
    /// <summary>
    /// 12 bytes. Parts of a compressed reply would also carry extra fields, but those are rejected
    /// before the header length matters.
    /// </summary>
    private const int HeaderLength = 4 /* header */ + 4 /* id */ + 1 /* number of parts */
        + 1 /* index */ + 2 /* maximum datagram size */;

    private const uint CompressedFlag = 0x80000000;

    private int? _id;
    private byte[][] _parts = Array.Empty<byte[]>();

    /// <summary>
    /// Takes one split datagram and, when it completes the reply, returns the
    /// joined payload; otherwise null. Parts are accepted in any order. A reply
    /// whose id carries the compressed flag is not supported.
    /// </summary>
    public byte[]? Add(ReadOnlySpan<byte> packet)
    {
        if (!A2sProtocol.IsSplit(packet) || packet.Length < HeaderLength)
            throw new A2sProtocolException("Not a split server-query packet.");

        int id = BinaryPrimitives.ReadInt32LittleEndian(packet[4..]);

        if ((id & CompressedFlag) != 0)
            throw new A2sProtocolException("Compressed split replies are not supported.");

        int total = packet[8];
        int number = packet[9];

        // The part number is zero-based, so it must be below the total. A total of zero would
        // leave nothing to join.
        if (total == 0 || number >= total)
            throw new A2sProtocolException("Inconsistent split packet numbering.");

        // A different id or number of parts starts a new reply.
        if (_id != id || _parts.Length != total)
        {
            _id = id;
            _parts = new byte[total][];
        }

        // A repeated part number replaces the earlier copy. The copy is needed because the span
        // may point into a receive buffer that gets reused.
        _parts[number] = packet[HeaderLength..].ToArray();

        if (_parts.Any(part => part is null))
            return null;

        // Parts are joined in index order, not arrival order. The joined bytes start with the
        // header of the single-packet reply.
        return _parts.SelectMany(part => part).ToArray();
    }
}
