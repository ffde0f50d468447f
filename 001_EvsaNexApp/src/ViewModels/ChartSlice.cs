namespace EvsaNex.App.ViewModels;

/// <summary>
/// One coloured slice of a chart, with what it is and how much it is.
/// </summary>
/// <param name="Label">Its label.</param>
/// <param name="Amount">How much of the whole it is.</param>
/// <param name="Series">Its colour: the same number is the same colour through the whole chart.</param>
/// <param name="Tooltip">Its hover text — what it is, and how much.</param>
public sealed record ChartSlice(string Label, double Amount, int Series, string Tooltip);
