using System;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// One jar on a delta site: what turns the client's jar (<see cref="FromSha256"/>,
/// <see cref="FromSizeBytes"/>) into the organiser's (<see cref="ToSha256"/>), in the given
/// <see cref="Format"/>, downloaded from <see cref="Url"/> with its own checksum and size.
/// </summary>
public sealed record ModDelta(
    string FileName, string FromSha256, long FromSizeBytes, string ToSha256,
    string Format, Uri Url, string Sha256, long SizeBytes);
