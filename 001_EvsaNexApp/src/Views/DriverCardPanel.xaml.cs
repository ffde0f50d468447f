using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La fiche d'un camionneur, par-dessus les classements et le Logbook, avec la part du staff quand
/// c'est lui qui la lit. Tout vient du <see cref="ViewModels.CommunityViewModel"/> de la fenêtre
/// (<c>Community</c>).</summary>
public partial class DriverCardPanel : UserControl
{
    public DriverCardPanel() => InitializeComponent();
}
