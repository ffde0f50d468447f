namespace EvsaNex.Core.Graphics;

/// <summary>
/// What one pass of the DirectX 12 watch read in the game's log: the outcome, and for a failure
/// its reason and detail (the failure line, or the renderer the game started in), with how long
/// the game ran when the log tells.
/// </summary>
public sealed record Dx12WatchVerdict(
    Dx12WatchOutcome Outcome,
    Dx12FailureReason? Reason = null,
    string? Detail = null,
    TimeSpan? RunTime = null);
