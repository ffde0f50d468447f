using System.Collections.Generic;

namespace EvsaNex.Core.Community.Boards;

/// <summary>
/// One metric ranking inside a <see cref="PeriodBoard"/>.
/// <see cref="Id"/> is the key of the metric; <see cref="Entries"/> holds its ranked entries.
/// </summary>
public sealed record BoardCategory(string Id, IReadOnlyList<BoardEntry> Entries);
