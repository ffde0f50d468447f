using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Les conditions d'utilisation de la communauté (<see cref="ViewModels.AccessViewModel"/>, <c>Access.IsTermsOpen</c>).</summary>
public partial class TermsView : UserControl
{
    public TermsView() => InitializeComponent();
}
