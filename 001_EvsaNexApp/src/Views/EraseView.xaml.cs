using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La demande d'effacer ses données du serveur de la communauté. Tout vient du
/// <see cref="ViewModels.CommunityViewModel"/> de la fenêtre (<c>Community</c>).</summary>
public partial class EraseView : UserControl
{
    public EraseView() => InitializeComponent();
}
