using System.Globalization;
using EvsaNex.Core.Community;

namespace EvsaNex.Core.Journal;

/// <summary>
/// Resolves any instant to the Month or ISO Week containing it, and a month label
/// back to its instant interval.
/// </summary>
public static class PeriodRules
{
    /// <summary>
    /// Parsed years stay far inside DateTimeOffset's range, so building the following month's start
    /// cannot overflow.
    /// </summary>
    private const int FirstYear = 2000;
    private const int LastYear = 9000;

    /// <summary>The zone a season's months are named in.</summary>
    public const string SeasonZoneId = "America/Toronto";

    /// <summary>
    /// The month containing <paramref name="at"/>. Labels at or after
    /// <paramref name="zoneFrom"/> start on <see cref="RewardRules.StartOf"/>'s day;
    /// every other month starts at midnight in the rules' offset.
    /// </summary>
    public static PeriodKey MonthOf(DateTimeOffset at, WeekRules rules, string? zoneFrom = null)
    {
        // Year and month come from the clock in the rules' offset, so an instant just after UTC
        // midnight on the 1st can still fall in the previous local month.
        DateTimeOffset local = at.ToOffset(rules.Offset);
        PeriodKey month = Month(local.Year, local.Month, rules, zoneFrom);

        // Local clock and the month's range can disagree at a boundary;
        // never return a month that does not actually contain the instant.
        if (at < month.Start)
        {
            // When a month starts on RewardRules.StartOf's day rather than at local midnight, its
            // bounds can drift off the local calendar month, so one step either way puts the
            // instant back inside.
            DateTimeOffset previous = local.AddMonths(-1);
            return Month(previous.Year, previous.Month, rules, zoneFrom);
        }

        if (at >= month.End)
        {
            DateTimeOffset next = local.AddMonths(1);
            return Month(next.Year, next.Month, rules, zoneFrom);
        }

        return month;
    }

    /// <summary>The ISO week containing <paramref name="at"/>, seven days from its start.</summary>
    public static PeriodKey WeekOf(DateTimeOffset at, WeekRules rules)
    {
        // Near New Year the ISO year can differ from the calendar year. For example, 2024-12-30 is
        // 2025-W01, so the label takes its year from ISOWeek.GetYear and not from start.Year.
        DateTimeOffset start = rules.StartOf(at);
        string label = $"{ISOWeek.GetYear(start.Date).ToString("0000", CultureInfo.InvariantCulture)}-W"
            + $"{ISOWeek.GetWeekOfYear(start.Date).ToString("00", CultureInfo.InvariantCulture)}";

        return new PeriodKey(PeriodKind.Week, start, start.AddDays(7), label);
    }

    /// <summary>Parses <c>YYYY-MM</c> into its key, or <c>false</c>.</summary>
    public static bool TryParseMonth(string? label, WeekRules rules, out PeriodKey key, string? zoneFrom = null)
    {
        key = default;

        if (!TryParseLabel(label, out int year, out int month))
        {
            return false;
        }

        key = Month(year, month, rules, zoneFrom);
        return true;
    }

    /// <summary>True if <paramref name="label"/> is a well-formed <c>YYYY-MM</c>.</summary>
    public static bool IsMonthLabel(string? label)
    {
        return label is not null && TryParseLabel(label, out _, out _);
    }

    /// <summary>The month before <paramref name="key"/>, for stepping back through history.</summary>
    public static PeriodKey PreviousMonth(PeriodKey key, WeekRules rules, string? zoneFrom = null)
    {
        // One tick before the start lands in the previous month under the same rules and zoneFrom,
        // so a switch of month start rule between the two months is honoured.
        return MonthOf(key.Start.AddTicks(-1), rules, zoneFrom);
    }

    private static bool TryParseLabel(string? label, out int year, out int month)
    {
        month = year = 0;
        return label is
            {
                // The label must be exactly seven characters, and NumberStyles.None rejects signs
                // and spaces, so "2026-7" and "+026-07" both fail.
                Length: 7,
            } item
            && item[4] == '-'
            && int.TryParse(item.AsSpan(0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out year)
            && int.TryParse(item.AsSpan(5, 2), NumberStyles.None, CultureInfo.InvariantCulture, out month)
            && year is >= FirstYear and <= LastYear
            && month is >= 1 and <= 12;
    }

    /// <summary>The month from the start of its 1st to the start of the next month's 1st.</summary>
    private static PeriodKey Month(int year, int month, WeekRules rules, string? zoneFrom)
    {
        (int nextYear, int nextMonth) = month is 12 ? (year + 1, 1) : (year, month + 1);

        // End is the next month's start, so months are half-open and consecutive keys neither
        // overlap nor leave a gap.
        return new PeriodKey(
            PeriodKind.Month,
            StartOf(year, month, rules, zoneFrom),
            StartOf(nextYear, nextMonth, rules, zoneFrom),
            Label(year, month));
    }

    /// <summary>
    /// The start of the 1st of a month: midnight in the rules' offset when no
    /// <paramref name="zoneFrom"/> is given or the label comes before it, otherwise
    /// <see cref="RewardRules.StartOf"/> for that day.
    /// </summary>
    private static DateTimeOffset StartOf(int year, int month, WeekRules rules, string? zoneFrom)
    {
        string label = Label(year, month);

        // Ordinal order works because labels are fixed-width and zero-padded: "2026-07" sorts
        // before "2026-10".
        if (zoneFrom is null || string.CompareOrdinal(label, zoneFrom) < 0)
        {
            return new DateTimeOffset(year, month, 1, 0, 0, 0, rules.Offset);
        }

        return RewardRules.StartOf(new DateOnly(year, month, 1));
    }

    private static string Label(int year, int month)
    {
        return $"{year.ToString("0000", CultureInfo.InvariantCulture)}-{month.ToString("00", CultureInfo.InvariantCulture)}";
    }
}
