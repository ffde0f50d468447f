using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Le Logbook du lanceur : ses huit onglets (journée, voyages, finances, bilan, permis, en
/// route, compagnie, classement), le consentement et le partage. Tout vient du
/// <see cref="ViewModels.JournalViewModel"/> de la fenêtre (<c>Journal</c>).</summary>
public partial class JournalView : UserControl
{
    public JournalView() => InitializeComponent();
}
