using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Community.Boards;

/// <summary>
/// Ranked boards for one period: one <see cref="BoardCategory"/> per metric, with the period's
/// start and end and the time the board was built.
/// </summary>
public sealed record PeriodBoard(
    string Period,
    string Label,
    DateTimeOffset Start,
    DateTimeOffset End,
    DateTimeOffset BuiltAt,
    IReadOnlyList<BoardCategory> Categories);
