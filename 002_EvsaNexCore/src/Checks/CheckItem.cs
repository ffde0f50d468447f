namespace EvsaNex.Core.Checks;

/// <summary>
/// Un point du diagnostic de démarrage du launcher.
/// <see cref="Fix"/> est optionnel : un check sans correction est informatif.
/// </summary>
public sealed record CheckItem(
    string Id,
    string Title,
    CheckStatus Status,
    string Detail,
    bool IsRequired,
    FixAction? Fix = null)
{
    /// <summary>
    /// Vrai si ce check empêche le démarrage du jeu.
    /// </summary>
    public bool BlocksPlay => IsRequired && Status != CheckStatus.Ok;
}
