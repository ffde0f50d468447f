using System.Globalization;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Community;

/// <summary>
/// How a convoy reads wherever the launcher shows it: its title, its kind and state, its day and
/// its departure city, and the calendar entries it makes beside the manifest's events.
/// </summary>
public static class ConvoyDisplay
{
    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-CA");

    /// <summary>The theme when there is one, otherwise the kind's name.</summary>
    public static string Title(ConvoyView convoy) =>
        convoy.Theme is { Length: > 0 } theme
            ? theme
            : convoy.Kind == ConvoyKinds.Welcome ? "Dorlavan d'accueil" : "Dorlavan";

    /// <summary>The kind, named; an unknown kind reads as it is sent.</summary>
    public static string KindName(string kind) => kind switch
    {
        ConvoyKinds.Theme => "Dorlavan à thème",
        ConvoyKinds.Welcome => "Accueil",
        _ => kind,
    };

    /// <summary>The state, in capitals as the card's kicker shows it.</summary>
    public static string StatusText(string status) => status switch
    {
        ConvoyStatus.Planned => "À CONFIRMER",
        ConvoyStatus.Scheduled => "CONFIRMÉ",
        ConvoyStatus.Cancelled => "ANNULÉ",
        _ => status.ToUpperInvariant(),
    };

    /// <summary>The start on this PC's clock: « samedi 7 mars à 20 h 00 ».</summary>
    public static string When(ConvoyView convoy)
    {
        var start = convoy.StartsAt.ToLocalTime();
        return start.ToString("dddd d MMMM", French) + " à " + start.ToString("H' h 'mm", French);
    }

    /// <summary>The city with its state, and « DLC » when the state is a DLC's.</summary>
    public static string CityLabel(ConvoyCity city)
    {
        var state = French.TextInfo.ToTitleCase(city.State.Replace('_', ' '));
        return $"{city.Name} ({state})" + (string.IsNullOrEmpty(city.Dlc) ? string.Empty : "  ·  DLC");
    }

    /// <summary>The calendar's convoys that still happen, as events beside the manifest's.</summary>
    public static IEnumerable<CommunityEvent> Events(ConvoyCalendar? calendar) =>
        (calendar?.Upcoming ?? [])
            .Where(convoy => convoy.Status != ConvoyStatus.Cancelled)
            .Select(convoy => new CommunityEvent(
                Title(convoy), convoy.StartsAt, convoy.EndsAt, convoy.TimeZone,
                convoy.Route ?? string.Empty, string.Empty));
}
