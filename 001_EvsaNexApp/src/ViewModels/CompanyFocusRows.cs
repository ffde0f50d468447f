/*
 * Immutable row records carry display strings plus the commands a WPF view binds to for each
 * company, request, crew member or successor entry. FilterChoice is the one mutable type: a fixed
 * value and label with a selectable flag.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace EvsaNex.App.ViewModels;

public sealed record CompanyListRow(
    string Name,
    string Seats,
    string Status,
    ICommand AskCommand,
    bool IsFocused = false,
    Brush? Brush = null,
    Geometry? Shape = null)
{
    public bool HasShape => Shape is not null;
}

public sealed record CompanyFocusView(
    string Kicker,
    string Title,
    string? Seats,
    string Week,
    string Status,
    ICommand AskCommand)
{
    /// <summary>
    /// False only when Seats is null; an empty string still counts as having seats.
    /// </summary>
    public bool HasSeats => Seats is not null;
}

public sealed record RequestRow(
    string Name,
    string Message,
    string When,
    ICommand AcceptCommand,
    ICommand DeclineCommand);

public sealed record CrewRow(
    string Name,
    ICommand TransferCommand,
    ICommand KickCommand,
    string? Mark = null,
    bool CanTransfer = true,
    bool CanKick = true,
    ICommand? RoleCommand = null,
    string? RoleLabel = null)
{
    public bool HasRoleCommand => RoleCommand is not null;
}

public sealed record SuccessorRow(string Name, bool IsChosen, ICommand ChooseCommand);

public sealed class FilterChoice(string value, string label) : Mvvm.ObservableObject
{
    public string Value { get; } = value;
    public string Label { get; } = label;

    /// <summary>
    /// Only selection changes after construction; Value and Label stay fixed.
    /// </summary>
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }

    /// <summary>
    /// Returning Label lets controls that render items as plain text show the label instead of the
    /// type name.
    /// </summary>
    public override string ToString() => Label;
}
