namespace EvsaNex.Core.Graphics;

/// <summary>
/// Résultat d'un changement de renderer. <c>RendererBefore</c> conserve le renderer à restaurer.
/// </summary>
public sealed record RendererSwitchResult(bool Changed, string? RendererBefore, string? BackupPath);
