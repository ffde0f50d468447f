namespace EvsaNex.App.ViewModels;

/// <summary>
/// One day slot of the weekly reward calendar strip: its letter, tooltip text, and whether the day
/// qualifies, is today, or has already been won.
/// </summary>
public sealed record RewardDayChip(string Letter, string Tooltip, bool Qualified, bool IsToday, bool Won);
