using System.Windows.Controls;

namespace EvsaNex.App.Views;

/// <summary>L'avis de mise à jour du lanceur (<see cref="ViewModels.UpdateViewModel"/>, <c>Update.IsPromptOpen</c>).</summary>
public partial class UpdateNoticeView : UserControl
{
    public UpdateNoticeView() => InitializeComponent();
}
