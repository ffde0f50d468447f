using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Le portail de départ (<see cref="ViewModels.StartGateViewModel"/>, <c>Gate</c>) : Steam, Discord et conditions, dans la colonne de gauche.</summary>
public partial class StartGateView : UserControl
{
    public StartGateView() => InitializeComponent();
}
