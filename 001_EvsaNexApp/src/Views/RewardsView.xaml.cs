using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>The daily rewards: today's play, the week, the candy and the caviar, the prize and its
/// question, the consent and the Discord link. Everything comes from the window's
/// <see cref="ViewModels.RewardsViewModel"/> (<c>Rewards</c>).</summary>
public partial class RewardsView : UserControl
{
    public RewardsView() => InitializeComponent();
}
