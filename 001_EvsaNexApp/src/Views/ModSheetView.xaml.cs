using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Les mods de la communauté : les fichiers du Workshop, les mods facultatifs et le mod installé
/// d'office. Tout vient du <see cref="ViewModels.MainViewModel"/> de la fenêtre.</summary>
public partial class ModSheetView : UserControl
{
    public ModSheetView() => InitializeComponent();
}
