namespace EvsaNex.Core.Overlay;

/// <summary>
/// Réglage d'un banneau du relais.
///
/// Les banneaux sont indépendants les uns des autres : glisser n'en déplace qu'un,
/// les masquer ou les agrandir non plus.
/// </summary>
public sealed record OverlayPanelPlacement
{
    /// <summary>Identifiant stable du banneau.</summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>Le banneau se montre aux ouvertures suivantes.</summary>
    public bool Visible { get; init; } = true;

    /// <summary>Position horizontale, en proportion de l'écran.</summary>
    public double X { get; init; }

    /// <summary>Position verticale, en proportion de l'écran.</summary>
    public double Y { get; init; }

    /// <summary>Taille du banneau, multiplicateur de l'affichage d'origine.</summary>
    public double Scale { get; init; } = 1;

    /// <summary>Moniteur du banneau (vide pour le principal).</summary>
    public string Monitor { get; init; } = string.Empty;
}
