namespace EvsaNex.App.ViewModels;

/// <summary>
/// One group of bars in what a chart drew.
/// </summary>
/// <param name="Label">What the group is.</param>
/// <param name="Bars">The bars in it, in the order they are drawn.</param>
/// <param name="IsCurrent">True for the current group, which the chart marks.</param>
/// <param name="Tooltip">The group's hover text.</param>
public sealed record ChartGroup(string Label, IReadOnlyList<ChartBar> Bars, bool IsCurrent, string Tooltip)
{
    /// <summary>
    /// True when two groups are drawn the same way.
    /// </summary>
    /// <remarks>
    /// The bars are compared by what they hold, which the record's own comparison does not: it compares
    /// a collection by reference, so two identical charts would not have been equal.
    /// </remarks>
    /// <param name="other">The group to compare with.</param>
    public bool Equals(ChartGroup? other) =>
        other is not null && Label == other.Label
        && IsCurrent == other.IsCurrent && Tooltip == other.Tooltip
        && Bars.SequenceEqual(other.Bars);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(Label, Tooltip);
}
