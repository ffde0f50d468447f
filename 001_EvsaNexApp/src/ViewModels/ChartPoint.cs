namespace EvsaNex.App.ViewModels;

/// <summary>
/// One point of a line a chart drew.
/// </summary>
/// <param name="Label">What the point is, written under the axis.</param>
/// <param name="Amount">Its value, in the same units as the other points of the line.</param>
/// <param name="Tooltip">The point's hover text.</param>
public sealed record ChartPoint(string Label, double Amount, string Tooltip);
