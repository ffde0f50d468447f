namespace EvsaNex.App.ViewModels;

/// <summary>
/// One bar of what a chart drew: which series it is and how high it was.
/// </summary>
/// <param name="Series">The series, which is its colour.</param>
/// <param name="Amount">How high the bar was, in the same units as the groups it belongs to.</param>
public sealed record ChartBar(int Series, double Amount);
