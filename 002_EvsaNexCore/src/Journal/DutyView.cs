namespace EvsaNex.Core.Journal;

/// <summary>
/// One gauge: a used fraction of its own 0-to-1 scale, with its label, value,
/// detail and level.
/// </summary>
public sealed record DutyGaugeView(
    string Label,
    string Value,
    string Detail,
    double Fraction,
    bool HasBar,
    DutyLevel Level);

/// <summary>One item on the checklist, already decided.</summary>
public sealed record DutyStepView(string Text, bool IsDone);

/// <summary>
/// One logged status, as a row, with whether it counts as an offence.
/// </summary>
public sealed record DutyLogRow(string Time, string Text, DutyStatus Status, bool IsOffence);

/// <summary>
/// One stretch of the day, positioned in its chart.
/// </summary>
public sealed record DutyBandView(double From, double To, DutyStatus Status);

/// <summary>
/// The day as a timeline: where it starts, how many hours it covers, the
/// stretches of each status and how far along the day now is.
/// </summary>
public sealed record DutyGridView(
    double StartHour,
    double Hours,
    IReadOnlyList<DutyBandView> Bands,
    double NowFraction);

/// <summary>
/// One clock of the day, with its text, detail, used fraction, level and the
/// minutes left.
/// </summary>
public sealed record DutyClockView(
    bool HasDay,
    string Text,
    string Detail,
    double UsedFraction,
    DutyLevel Level,
    long LeftMinutes);
