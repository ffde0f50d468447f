using EvsaNex.Core.Journal;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Every value is already a display string; the two flags carry the only state the row keeps.
/// </summary>
public sealed record OffenceRow(string When, string Label, string Detail, string Points, string Fine,
    bool IsOnRecord, bool IsFromGame);
/// <summary>
/// IsCredit sets the direction of the movement.
/// </summary>
public sealed record MoveRow(string When, string Label, string Amount, bool IsCredit);
/// <summary>
/// Fraction is the share of the gauge to fill.
/// </summary>
public sealed record GaugeRow(string Label, double Fraction, string Text, GaugeLevel Level);

/// <summary>
/// One line of a leaderboard.
/// </summary>
public sealed record BoardRow(int Rank, string Name, string Value, string Detail, bool IsYou,
    string? PublicId = null, long? CompanyId = null, string? Marks = null)
{
    /// <summary>Whether the row carries marks.</summary>
    public bool HasMarks => Marks is not null;
}

/// <summary>One stretch of the duty scale, for the gauge to draw.</summary>
public sealed record DutyBand(double From, double To, DutyStatus Status);
