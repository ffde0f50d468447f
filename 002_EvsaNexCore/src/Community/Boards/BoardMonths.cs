using System.Collections.Generic;

namespace EvsaNex.Core.Community.Boards;

/// <summary>
/// The keys of the currently tracked calendar months (e.g. ["2025-12","2026-01"]), stored as a
/// plain string list.
/// </summary>
public sealed record BoardMonths(IReadOnlyList<string> Months);
