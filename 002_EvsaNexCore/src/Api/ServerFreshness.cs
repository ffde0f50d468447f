using System;
using System.Net.Http;
using System.Text.Json;
using EvsaNex.Core.A2S;
using EvsaNex.Core.IO;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Api;

public static class ServerFreshness
{
    public const int StaleAfterRefreshes = 3;
    /// <summary>
    /// Shown in place of a count that is offline, missing or stale.
    /// </summary>
    public const string Unknown = "—";
    public static readonly TimeSpan MinimumStaleAge = TimeSpan.FromSeconds(90);

    /// <summary>
    /// Stale once the age exceeds three refresh intervals, but never sooner than 90 seconds: a 20 s
    /// interval gives max(90, 60) = 90 s, a 60 s interval gives 180 s.
    /// </summary>
    public static bool IsStale(TimeSpan age, TimeSpan refreshInterval) =>
        age > TimeSpan.FromTicks(Math.Max(MinimumStaleAge.Ticks,
                                          refreshInterval.Ticks * StaleAfterRefreshes));

    /// <summary>What the player-count cell shows for one server: the live count when
    /// the reading is fresh and reachable, the unknown dash otherwise — never a stale
    /// count dressed as live.</summary>
    public static string PlayerCount(ServerStatus? status, bool isStale) =>
        status is { IsOnline: true, Info: { } info } && !isStale
            ? info.Players.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : Unknown;
}

public sealed class ApiUnavailableException : Exception
{
    public ApiUnavailableException(string message) : base(message) { }
}
