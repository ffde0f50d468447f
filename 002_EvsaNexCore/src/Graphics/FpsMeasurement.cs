/*
 * Holds one frame-rate capture for a renderer, with an optional GPU model.
 */
namespace EvsaNex.Core.Graphics;

public sealed record FpsMeasurement(
    DateTimeOffset TakenAt,
    Renderer Renderer,
    FrameStats Stats,
    string? GpuModel = null);
