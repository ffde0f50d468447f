namespace EvsaNex.Core.Graphics;

/// <summary>
/// DirectX 12 did not hold at the last departure, kept until the player goes back to DirectX 11
/// or dismisses it. <c>Detail</c> is the renderer the game fell back to for
/// <see cref="Dx12FailureReason.NotUsed"/>, the failure line otherwise; <c>RunSeconds</c> is how
/// long the game ran, when known.
/// </summary>
public sealed record RendererRollback(Dx12FailureReason Reason, string? Detail = null, double? RunSeconds = null);
