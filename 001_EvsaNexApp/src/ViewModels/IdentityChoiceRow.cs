using System.Windows.Input;
using System.Windows.Media;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Une ligne du choix d'identité de profil : pastille de la valeur
/// choisie, nom, coche de sélection et commande de choix.
/// </summary>
public sealed record IdentityChoiceRow(
    string? Id,
    string Name,
    Brush Brush,
    Geometry? Shape,
    bool IsChosen,
    ICommand ChooseCommand);
