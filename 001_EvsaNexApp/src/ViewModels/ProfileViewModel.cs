namespace EvsaNex.App.ViewModels;

// Small records the Profile page data-binds to.

/// <summary>A badge shown on the profile.</summary>
public sealed record BadgeRow(string Icon, string Title, string Detail);

/// <summary>A headline stat cell (jobs / km / hours ...).</summary>
public sealed record StatRow(string Icon, string Value, string Caption);

/// <summary>Your position on one board.</summary>
public sealed record RankChip(string Rank, string Board);

/// <summary>One bar of the weekly trend.</summary>
public sealed record TrendBar(string Label, string Km, string Deliveries, double BarHeight, bool IsCurrent);
