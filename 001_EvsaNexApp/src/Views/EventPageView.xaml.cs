using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La page de l'événement de la communauté : son classement, ses prix, ses règles et son
/// affiche, avec le décor d'horreur quand l'événement le veut. Tout vient du
/// <see cref="ViewModels.CommunityViewModel"/> de la fenêtre (<c>Community</c>).</summary>
public partial class EventPageView : UserControl
{
    public EventPageView() => InitializeComponent();
}
