using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La carte « Accès membre » : les étapes qui manquent avant les mods réservés aux membres.
/// Tout vient du <see cref="ViewModels.AccessViewModel"/> de la fenêtre (<c>Access</c>).</summary>
public partial class AccessCard : UserControl
{
    public AccessCard() => InitializeComponent();
}
