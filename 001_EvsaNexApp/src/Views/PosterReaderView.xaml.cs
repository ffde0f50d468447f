using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>L'affiche d'une nouvelle (<see cref="ViewModels.PosterReaderViewModel"/>, <c>Poster</c>).</summary>
public partial class PosterReaderView : UserControl
{
    public PosterReaderView() => InitializeComponent();
}
