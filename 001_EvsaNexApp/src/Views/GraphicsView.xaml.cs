using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>Les options graphiques : la carte et les options de son pilote, DirectX 11 ou 12, la
/// mesure des images par seconde, le guide de mise à l'échelle et le diagnostic. Tout vient du
/// <see cref="ViewModels.GraphicsViewModel"/> de la fenêtre (<c>Graphics</c>).</summary>
public partial class GraphicsView : UserControl
{
    public GraphicsView() => InitializeComponent();
}
