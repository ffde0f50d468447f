using System.Windows.Input;
using EvsaNex.App.Mvvm;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One numbered step in the 3-step funnel's progress bar. Carries just what the chip needs to
/// draw itself and decide what a select means: install lifecycle stays in InstallPageViewModel.
/// </summary>
public sealed class StepChipViewModel : ObservableObject
{
    private bool _isCurrent;

    public StepChipViewModel(int index, string title, ICommand select)
    {
        // Formatted with the invariant culture so the chip shows plain digits in every locale;
        // index 0 reads "1".
        Number = (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        Title = title;
        Index = index;
        SelectCommand = select;
    }

    /// <summary>1-based label, like the step itself. Index stays the 0-based list position.</summary>
    public string Number { get; }

    public string Title { get; }
    public int Index { get; }
    public ICommand SelectCommand { get; }

    public bool IsCurrent
    {
        get => _isCurrent;
        // Set from outside; only one chip should be current at a time, and the owning list keeps
        // that rule.
        set => Set(ref _isCurrent, value);
    }
}
