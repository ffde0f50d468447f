using System;
using System.Collections.Generic;
using EvsaNex.Core.A2S;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Api;

/// <summary>What one server's row is worth: its polled status and, once the API
/// has spoken, the rolling player-count history. <c>History</c> is null when the
/// reading did not come from the API.</summary>
public sealed record ServerReading(
    ServerEntry Entry,
    ServerStatus Status,
    IReadOnlyList<int?>? History,
    DateTimeOffset? CheckedAt = null,
    string? ApiId = null)
{
    /// <summary>
    /// A null History marks the row as polled directly, an empty list still counts as from the API.
    /// </summary>
    public bool IsFromApi => History is not null;
}
