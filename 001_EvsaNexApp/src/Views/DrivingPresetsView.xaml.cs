using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>L'expérience de conduite d'un profil (<see cref="ViewModels.DrivingViewModel"/>, <c>Driving</c>) : expériences, options et la question avant de perdre son classement.</summary>
public partial class DrivingPresetsView : UserControl
{
    public DrivingPresetsView() => InitializeComponent();
}
