using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La carte du guide pour rejoindre le serveur (<see cref="ViewModels.JoinGuideViewModel"/>, <c>Guide</c>), dans la colonne de gauche.</summary>
public partial class JoinGuideView : UserControl
{
    public JoinGuideView() => InitializeComponent();
}
