namespace EvsaNex.App.ViewModels;

/// <summary>
/// One entry of a chart's legend: the series whose colour it shows, its label, its amount and its
/// share (both empty where the legend only names the series).
/// </summary>
public sealed record LegendItem(int Series, string Label, string Value, string Share);
