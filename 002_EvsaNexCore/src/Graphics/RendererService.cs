using EvsaNex.Core.Game;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Le renderer passe par <c>r_device</c>, écrit directement dans le fichier de configuration du jeu.
/// </summary>
public sealed class RendererService(ConfigCfgService config)
{
    public static Renderer Current(string configPath)
        => RendererCvar.Parse(ConfigCfgService.ReadValue(configPath, RendererCvar.Name));

    public RendererSwitchResult EnableDirectX12(string configPath, string? remembered)
    {
        var previous = ConfigCfgService.ReadValue(configPath, RendererCvar.Name) ?? string.Empty;
        var result = config.SetValue(configPath, RendererCvar.Name, RendererCvar.DirectX12);
        // When the file already asked for DX12, writing the old value would lose the real previous
        // renderer, so the remembered one is kept instead.
        var rendererBefore = RendererCvar.Parse(previous) == Renderer.DirectX12 ? remembered : previous;
        return new RendererSwitchResult(result.Changed, rendererBefore, result.BackupPath);
    }

    public RendererSwitchResult RestoreDirectX11(string configPath, string? remembered)
    {
        // "Restaurer" veut dire ce qui était là avant : DirectX 11 si rien n'était mémorisé.
        var previous = remembered is not null && RendererCvar.Parse(remembered) != Renderer.DirectX12
            ? remembered
            : RendererCvar.DirectX11;
        var result = config.SetValue(configPath, RendererCvar.Name, previous);
        // Null because after a restore there is nothing left to remember.
        return new RendererSwitchResult(result.Changed, null, result.BackupPath);
    }
}
