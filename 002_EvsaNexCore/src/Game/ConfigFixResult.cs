namespace EvsaNex.Core.Game;

/// <summary>What applying the fix did to the configuration file.</summary>
/// <param name="Changed">True when the file was rewritten.</param>
/// <param name="BackupPath">Where the previous content was set aside, when rewritten.</param>
public sealed record ConfigFixResult(bool Changed, string? BackupPath);
