using System.Windows.Input;

namespace EvsaNex.App.ViewModels;

/// <summary>One week of a convoy's streaming points, shown inside a company.</summary>
public sealed record CompanyWeekRow(
    string Name,
    string Role,
    string Value,
    string Detail,
    double Fraction,
    string Percent,
    bool IsYou,
    bool IsShared,
    int Place = 0,
    string Deliveries = "",
    string Distance = "",
    bool HasPermit = false,
    string PermitText = "",
    int PermitPoints = 0,
    int PermitMax = 0,
    bool IsPermitSuspended = false);

/// <summary>A numbered Community board seat, in order, for the events map.</summary>
/// <remarks>
/// A taken seat may carry its holder's public id; a seat with no id is inert.
/// </remarks>
public sealed record SeatRow(
    int Number,
    string Name,
    string Role,
    bool IsFree,
    bool IsYou,
    string? PublicId = null)
{
    /// <summary>Whether there is a network listing to open for this seat.</summary>
    public bool CanOpen => PublicId is not null;
}

/// <summary>An invitation awaiting an answer, or one already sent.</summary>
public sealed record InvitationRow(
    string Text,
    ICommand AcceptCommand,
    ICommand DeclineCommand,
    ICommand CancelCommand,
    string AcceptLabel = "Accepter",
    string? Note = null);

/// <summary>One registered racer eligible to be seated, for admin.assign-driver's picker.</summary>
public sealed record CandidateRow(string Name, string CompanyTag, ICommand ChooseCommand);
