using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La fiche « À propos » (<c>IsAboutOpen</c>) : version, mentions, crédit de la musique, détection et mises à jour.</summary>
public partial class AboutView : UserControl
{
    public AboutView() => InitializeComponent();
}
