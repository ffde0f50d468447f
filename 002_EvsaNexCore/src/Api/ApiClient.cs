/*
 * Immutable records for API data: a position report with heading, speed and optional route, a map
 * snapshot of named drivers with the age of each reading, and logbook corrections since a given
 * time.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Api;

public sealed record PositionReport(
    double X, double Y, double Z,
    double Heading, double SpeedKmh, string? Route);

public sealed record MapDriver(
    string Name, double X, double Z, double? Heading,
    double? SpeedKmh, string? Route, double AgeSeconds);

public sealed record ApiMap(DateTimeOffset GeneratedAt, IReadOnlyList<MapDriver> Drivers);

public sealed record LogbookCorrections(
    DateTimeOffset Since,
    IReadOnlyList<string> VoidedOffences,
    IReadOnlyList<string>? VoidedDutyOffences = null,
    IReadOnlyList<string>? BeforeOpening = null);
