using EvsaNex.App.Mvvm;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// One selectable profile in a 1-of-N choice list.
public sealed class DrivingProfileChoice : ObservableObject
{
    private bool _isSelected;

    public DrivingProfileChoice(AtsProfile profile)
    {
        Profile = profile;
        Label = Messages.DrivingProfileChip(profile);
    }

    public AtsProfile Profile { get; }

    public string Label { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}

/// One preset card: a title, a description line, and a badge shown while it is the current one.
public sealed class DrivingPresetCard : ObservableObject
{
    private bool _isSelected;
    private bool _isCurrent;

    public DrivingPresetCard(DrivingPreset preset)
    {
        Preset = preset;
        Name = Messages.DrivingPresetName(preset);
        Description = Messages.DrivingPresetDescription(preset);
    }

    public DrivingPreset Preset { get; }

    public string Name { get; }

    public string Description { get; }

    /// The badge text for the current preset.
    public string CurrentBadge => "ACTUEL";

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }

    public bool IsCurrent
    {
        get => _isCurrent;
        set => Set(ref _isCurrent, value);
    }
}

/// One option row: a checkbox with its label and a plain-language explanation, plus a pending
/// badge that names the change as scheduled rather than applied.
public sealed class DrivingOptionRow : ObservableObject
{
    private readonly Action<DrivingOptionRow, bool> _choose;

    private bool _isOn;
    private bool _isPending;
    private bool _isEnabled;

    public DrivingOptionRow(DrivingOption option, Action<DrivingOptionRow, bool> choose)
    {
        _choose = choose;
        Option = option;
        Name = Messages.DrivingOptionName(option);
        Explanation = Messages.DrivingOptionExplanation(option);
    }

    public DrivingOption Option { get; }

    public string Name { get; }

    public string Explanation { get; }

    /// Pending badge text: names the change as scheduled for the next run, not applied to the
    /// running one.
    public string PendingNote => "En attente : appliqué au prochain départ";

    public bool IsOn
    {
        get => _isOn;
        set
        {
            // Guards against the binding writing back the value Show just raised, which would call
            // the owner again.
            if (value != _isOn)
            {
                _choose(this, value);
            }
        }
    }

    public bool IsPending
    {
        get => _isPending;
        private set => Set(ref _isPending, value);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        private set => Set(ref _isEnabled, value);
    }

    public void Show(bool isOn, bool isPending, bool isEnabled)
    {
        // Written to the field directly because the IsOn setter would route through the owner
        // instead of storing.
        _isOn = isOn;
        Raise(nameof(IsOn));
        IsPending = isPending;
        IsEnabled = isEnabled;
    }
}
