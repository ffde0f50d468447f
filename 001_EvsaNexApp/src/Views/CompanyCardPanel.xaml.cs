using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La fiche d'une compagnie : ses totaux, ses places, ses dernières semaines et ses camionneurs. Tout
/// vient du <see cref="ViewModels.CommunityViewModel"/> de la fenêtre (<c>Community</c>).</summary>
public partial class CompanyCardPanel : UserControl
{
    public CompanyCardPanel() => InitializeComponent();
}
