using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>« Mon jeu plante » : ce que disent les journaux du jeu, et le zip à préparer pour le staff.
/// Tout vient du <see cref="ViewModels.TroubleshootViewModel"/> de la fenêtre (<c>Troubleshoot</c>).</summary>
public partial class TroubleshootView : UserControl
{
    public TroubleshootView() => InitializeComponent();
}
