using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Les questions de la page d'accueil : partage au classement, fiche du camionneur, données de conduite et nouveau départ.</summary>
public partial class HomePromptsView : UserControl
{
    public HomePromptsView() => InitializeComponent();
}
