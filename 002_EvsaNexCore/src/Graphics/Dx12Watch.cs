namespace EvsaNex.Core.Graphics;

/// <summary>
/// A departure under DirectX 12 still waiting for its verdict: when the attempt began, and the
/// config.cfg it was made with, beside which the game writes its log.
/// </summary>
public sealed record Dx12Watch(DateTimeOffset Since, string ConfigPath);
