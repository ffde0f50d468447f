namespace EvsaNex.Core.Graphics;

/// <summary>What the launcher remembers about the renderer between runs.</summary>
public sealed record GraphicsSettings
{
    /// <summary>The last time DirectX 12 was seen to start.</summary>
    public DateTimeOffset? Dx12LastStartedAt { get; init; }

    /// <summary>The device a launch option asked for at the last departure, overriding r_device.</summary>
    public string? LaunchOptionDevice { get; init; }

    /// <summary>A failed DirectX 12 start the player has not answered yet.</summary>
    public RendererRollback? Rollback { get; init; }

    /// <summary>The r_device value before the launcher switched to DirectX 12, for the way back.</summary>
    public string? RendererBefore { get; init; }

    /// <summary>The DirectX 12 departure being watched, if any.</summary>
    public Dx12Watch? Dx12Watch { get; init; }
}
