using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Les paramètres du lanceur (<c>IsSettingsOpen</c>) : le formulaire de <see cref="ViewModels.MainViewModel"/>, la musique et l'effacement des données.</summary>
public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();
}
