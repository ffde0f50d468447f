/*
 * Holds the patch types: the IOException subtype raised when a patch cannot be read or applied,
 * the decoded header with lowercase hex SHA-256 values, and the totals CreateAsync reports.
 */
using System.Buffers;
using System.Security.Cryptography;
using System.Text.Json;

namespace EvsaNex.Core.Mods;

public sealed class ModPatchException : IOException
{
    public ModPatchException(string message) : base(message)
    {
    }
}

public sealed record ModPatchHeader(long FromSize, string FromSha256, long ToSize, string ToSha256, int SegmentCount);

public sealed record ModPatchStats(
    string FromSha256, long FromSize, string ToSha256, long ToSize, int Segments,
    long CopiedBytes, long DataBytes, long PatchBytes);
