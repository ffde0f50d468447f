namespace EvsaNex.Core.Update;

/// <summary>What a shortcut launches, and the icon it shows; null when it names none.</summary>
public sealed record ShortcutTarget(string Target, string? Icon);
