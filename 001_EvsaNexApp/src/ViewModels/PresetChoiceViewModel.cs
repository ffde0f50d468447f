/*
 * Holds one preset-picker row's label, an IsYours flag and a save command given at construction,
 * plus two fixed French captions.
 */
using System.Windows.Input;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One row of the preset picker.
/// </summary>
public sealed class PresetChoiceViewModel
{
    public PresetChoiceViewModel(string label, bool isYours, ICommand save)
    {
        Label = label;
        IsYours = isYours;
        SaveCommand = save;
    }

    public string Label { get; }
    public bool IsYours { get; }

    public ICommand SaveCommand { get; }

    /// <summary>
    /// Returns the same text on every row, whatever IsYours is.
    /// </summary>
    public string YourCard => "TA CARTE";

    public string SaveLabel => "Enregistrer le préréglage…";
}
