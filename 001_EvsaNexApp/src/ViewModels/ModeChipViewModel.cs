using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Un mode d'agrandissement affiché en pastille dans l'Atelier : son nom et son
/// ratio (« Équilibré  ×2 »), et si c'est le mode actif.
///
/// Le XAML se contente d'afficher <see cref="Label"/> et de marquer
/// <see cref="IsSelected"/>.
/// </summary>
public sealed class ModeChipViewModel : ObservableObject
{
    public ModeChipViewModel(UpscaleMode mode, ICommand choose)
    {
        Mode = mode;
        // Two spaces separate the mode name from its ratio, as in « Équilibré  ×2 ».
        Label = Messages.UpscaleModeName(mode) + "  " + Messages.UpscaleRatioText(mode);
        ChooseCommand = choose;
    }

    /// <summary>Le mode dont la pastille parle.</summary>
    public UpscaleMode Mode { get; }

    /// <summary>« Équilibré  ×2 ».</summary>
    public string Label { get; }

    /// <summary>Choisit ce mode : on clique la pastille.</summary>
    public ICommand ChooseCommand { get; }

    private bool _isSelected;

    /// <summary>Vrai pour la pastille du mode actif.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        // Set raises a change only when the value really changes, so marking the active mode again
        // sends nothing.
        set => Set(ref _isSelected, value);
    }
}
