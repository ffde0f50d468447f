using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Les vérifications avant de jouer : chaque ligne et sa réparation, le passage en force et
/// la carte d'accès membre. Tout vient du <see cref="ViewModels.MainViewModel"/> de la fenêtre.</summary>
public partial class ChecksView : UserControl
{
    public ChecksView() => InitializeComponent();
}
