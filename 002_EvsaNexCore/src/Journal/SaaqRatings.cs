using System.Text.Json;

namespace EvsaNex.Core.Journal;

/// <summary>One offence's demerit points and its fine, if there is one.</summary>
/// <param name="Rule">
/// Which rule sets the fine: <see cref="Always" />, <see cref="SpeedGrid" />, <see cref="SpeedGridFineOnly" />, <see cref="Repeat" /> or
/// <see cref="NotMapped" />.
/// </param>
/// <param name="Points">The demerit points the offence carries.</param>
/// <param name="FineMin">The lowest fine, if there is one.</param>
/// <param name="FineMax">The highest fine, if there is one.</param>
/// <param name="FineSource">Where the fine came from.</param>
public sealed record SaaqOffenceRule(
    string Rule,
    int Points = 0,
    long? FineMin = null,
    long? FineMax = null,
    string? FineSource = null)
{
    /// <summary>The fine and the points both come from the speed grid.</summary>
    public const string SpeedGrid = "speedGrid";

    /// <summary>Only the fine comes from the speed grid.</summary>
    public const string SpeedGridFineOnly = "speedGridFineOnly";

    /// <summary>One fixed figure, always applied.</summary>
    public const string Always = "always";

    /// <summary>The figure applied to a repeat offence.</summary>
    public const string Repeat = "repeat";

    /// <summary>No figure is mapped for this offence.</summary>
    public const string NotMapped = "notMapped";

    /// <summary>The values the file may contain, so that an unknown kind fails where it is read.</summary>
    public static readonly IReadOnlySet<string> Known =
        new HashSet<string>(StringComparer.Ordinal) { SpeedGrid, SpeedGridFineOnly, Always, Repeat, NotMapped };

    /// <summary>Whether this rule is answered by the speed grid rather than at a fixed amount.</summary>
    public bool UsesSpeedGrid => Rule is SpeedGrid or SpeedGridFineOnly;
}

/// <summary>The revocation figures: how long a licence is withdrawn once the points threshold is reached.</summary>
/// <param name="Source">Where the figures came from.</param>
/// <param name="PreviousWindowMonths">How far back earlier revocations are counted.</param>
/// <param name="PointsRemoved">How many points a revocation removes.</param>
/// <param name="RemainingLifetimeMonths">How long the remaining points stay in the record after a revocation.</param>
public sealed record SaaqRevocation(
    string Source,
    int PreviousWindowMonths,
    int PointsRemoved,
    int RemainingLifetimeMonths)
{
    /// <summary>The columns: the number of earlier revocation months each column starts at.</summary>
    public IReadOnlyList<int> PreviousMonths { get; init; } = Array.Empty<int>();

    /// <summary>The rows, each with its own length per column, against its own starting number of points.</summary>
    public IReadOnlyList<SaaqRevocationRow> Rows { get; init; } = Array.Empty<SaaqRevocationRow>();

    /// <summary>
    /// Answers by the last row whose starting points the holder has reached, and the last column whose start the earlier months have reached.
    /// </summary>
    public int MonthsFor(int held, int previousMonths)
    {
        // Falls back to the first row when the holder is below every starting point, and throws on
        // an empty list, which Validate rejects. With rows starting at 15, 20 and 30, a holder of
        // 22 gets the row starting at 20.
        SaaqRevocationRow row = Rows.LastOrDefault(candidate => candidate.FromPoints <= held) ?? Rows[0];
        // Column 0 is the default. Validate requires it to start at 0, so any count below the next
        // column, including a negative one, lands here.
        int column = 0;
        for (int x = 0; x < PreviousMonths.Count; x++)
        {
            // There is no break, so the last matching column wins. This picks the right column
            // only because Validate requires the columns to go up. With columns 0 and 24, 12
            // earlier months lands on column 0 and 30 lands on column 1.
            if (PreviousMonths[x] <= previousMonths)
                column = x;
        }

        // Validate makes each row's Months as long as PreviousMonths, so this index stays in range
        // only for a validated instance.
        return row.Months[column];
    }

    /// <summary>
    /// Rejects the shapes the arithmetic doesn't have an answer for: the columns start at 0 and go up, the first row starts at the threshold,
    /// the rows go up, and each row has one positive length per column.
    /// </summary>
    internal void Validate(int threshold)
    {
        // The && chain short-circuits, so PreviousMonths[0] and Rows[0] are read only after their
        // counts are checked. The null checks on rows come before FromPoints and Months are read.
        if (PreviousWindowMonths > 0 &&
            PointsRemoved > 0 &&
            RemainingLifetimeMonths > 0 &&
            PreviousMonths is { Count: >= 1 } &&
            PreviousMonths[0] == 0 &&
            !PreviousMonths.Zip(PreviousMonths.Skip(1)).Any(pair => pair.Item2 <= pair.Item1) &&
            Rows.Count != 0 &&
            !Rows.Any(row => row is null) &&
            Rows[0].FromPoints == threshold &&
            !Rows.Zip(Rows.Skip(1)).Any(pair => pair.Item2.FromPoints <= pair.Item1.FromPoints) &&
            !Rows.Any(row => row.Months is null || row.Months.Count != PreviousMonths.Count || row.Months.Any(months => months <= 0)))
            return;

        // Throws JsonException so that a bad grid fails as a file-reading error, at the point the
        // file is read.
        throw new JsonException(
            "saaq.revocation: the columns start at 0 and go up, the first row starts at the threshold, and each row has one positive length per column.");
    }
}

/// <summary>One row of the grid, and the length a holder of at least <see cref="FromPoints" /> points gets for it.</summary>
/// <param name="Months">One entry per column of the parent <see cref="SaaqRevocation.PreviousMonths" />, in the same order.</param>
public sealed record SaaqRevocationRow(int FromPoints, IReadOnlyList<int> Months);

/// <summary>One revocation a holder went through.</summary>
/// <param name="Start">When the revocation started.</param>
/// <param name="End">When the revocation ends.</param>
/// <param name="Months">How many months the revocation lasts.</param>
/// <param name="PointsAt">The points the holder had when it started.</param>
public sealed record Revocation(DateTimeOffset Start, DateTimeOffset End, int Months, int PointsAt)
{
    /// <summary>Whether the length is counted in days rather than months; <c>false</c> by default.</summary>
    public bool InDays { get; init; }
}
