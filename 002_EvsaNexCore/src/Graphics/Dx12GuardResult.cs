namespace EvsaNex.Core.Graphics;

/// <summary>
/// The settings after one pass of the watch, and its verdict; no verdict when nothing was
/// watched.
/// </summary>
public sealed record Dx12GuardResult(GraphicsSettings Settings, Dx12WatchVerdict? Verdict);
