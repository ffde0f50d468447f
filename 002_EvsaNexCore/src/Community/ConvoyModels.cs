namespace EvsaNex.Core.Community;

/// <summary>Ville de départ d'un dorlavan.</summary>
public sealed record ConvoyCity(string Id, string Name, string State, string Dlc);

/// <summary>Une case du pattern.</summary>
public sealed record ConvoySlotView(string Key, string Kind, string Weekday, string Time, int DurationMinutes);

/// <summary>Une séance (pattern ou agenda), prête pour le web.</summary>
public sealed record ConvoyView(
    long? Id,                 // null = prévisionnelle, pas encore persistée
    string Kind,              // theme | welcome
    string Status,
    DateTimeOffset StartsAt,
    DateTimeOffset EndsAt,
    string TimeZone,
    string LocalStart,
    int DurationMinutes,
    string? Slot,             // case du pattern, null pour un dorlavan ponctuel
    string SlotDay,           // jour de la semaine du dorlavan
    string? Theme,
    ConvoyCity? Departure,
    string? Route,
    string Host,
    string? Mentor,
    int? MaxPlayers,
    string? Notes);

/// <summary>Pattern + agenda des séances.</summary>
public sealed record ConvoyCalendar(
    string TimeZone,
    IReadOnlyList<ConvoySlotView> Slots,
    IReadOnlyList<ConvoyView> Upcoming,
    long Revision = 0);  // compteur de révision

/// <summary>Kinds gérés.</summary>
public static class ConvoyKinds
{
    /// <summary>
    /// These literals are the values ConvoyView.Kind carries, so renaming one changes which
    /// existing kind strings IsKnown accepts.
    /// </summary>
    public const string Theme = "theme";
    public const string Welcome = "welcome";

    /// <summary>
    /// Ordinal, case-sensitive match, so "Theme" or " theme" is rejected. A null kind gives false
    /// rather than throwing. Any new kind must be added here as well as declared above.
    /// </summary>
    public static bool IsKnown(string kind) => kind == Theme || kind == Welcome;
}
