using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>The staff dashboard: its sections (convoys, offences, streamers, the staff journal,
/// companies), the convoy form and the reason form. Everything comes from the window's
/// <see cref="ViewModels.CommunityViewModel"/> (<c>Community</c>).</summary>
public partial class StaffDashboardView : UserControl
{
    public StaffDashboardView() => InitializeComponent();
}
