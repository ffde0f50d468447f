using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La compagnie du joueur dans l'onglet Compagnie du Logbook : la fonder, la rejoindre, la
/// gérer et la quitter. Tout vient du <see cref="ViewModels.CommunityViewModel"/> de la fenêtre
/// (<c>Community</c>).</summary>
public partial class CompanyPageView : UserControl
{
    public CompanyPageView() => InitializeComponent();
}
