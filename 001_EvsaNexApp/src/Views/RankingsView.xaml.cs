using System.Windows.Controls;
using EvsaNex.App.ViewModels;

namespace EvsaNex.App.Views;

/// <summary>La page des classements : périodes, listes, filtres, podiums, ta place et la légende. Tout vient
/// du <see cref="RankingsViewModel"/> de la fenêtre (<c>Rankings</c>), qui suit aussi la largeur de la page.</summary>
public partial class RankingsView : UserControl
{
    public RankingsView()
    {
        InitializeComponent();
        // The side panel and the season name in the Month tab follow the page's width.
        SizeChanged += (_, _) => (Root.DataContext as RankingsViewModel)?.SetWidth(ActualWidth);
    }
}
