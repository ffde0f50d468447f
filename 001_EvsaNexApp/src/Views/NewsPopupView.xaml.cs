using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>La nouvelle du dorlavan offerte après chaque chargement (<c>IsNewsPopupOpen</c>), avec ses notes et son affiche.</summary>
public partial class NewsPopupView : UserControl
{
    public NewsPopupView() => InitializeComponent();
}
