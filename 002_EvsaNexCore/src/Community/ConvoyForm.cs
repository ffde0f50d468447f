using System.Globalization;

namespace EvsaNex.Core.Community;

/// <summary>
/// The staff's convoy form, as typed: what still keeps it from being sent (<see cref="Problem"/>),
/// and the request it makes once nothing does (<see cref="Request"/>). The limits are
/// <see cref="ConvoyRules"/>'; the server checks them again.
/// </summary>
public static class ConvoyForm
{
    /// <summary>The first thing wrong with the form, or null when it can be sent.</summary>
    public static string? Problem(string kind, string date, string time, string duration, ConvoyCity? city,
        string theme, string route, string host, string mentor, string maxPlayers, string notes)
    {
        if (!ConvoyKinds.IsKnown(kind))
            return "Choisis le type de dorlavan.";
        if (ConvoyRules.ParseLocal(LocalStart(date, time)) is not { } start)
            return "Écris la date (AAAA-MM-JJ) et l'heure (HH:MM) du départ.";
        if (start.Date > DateTime.Today.AddDays(ConvoyRules.MaxDaysAhead))
            return $"Le départ est à {ConvoyRules.MaxDaysAhead} jours au plus.";
        if (duration.Trim().Length > 0 && (Whole(duration) is not { } minutes
                || minutes < ConvoyRules.MinDurationMinutes || minutes > ConvoyRules.MaxDurationMinutes))
            return $"La durée va de {ConvoyRules.MinDurationMinutes} à {ConvoyRules.MaxDurationMinutes} minutes.";
        if (city is null)
            return "Choisis la ville de départ.";
        if (kind == ConvoyKinds.Theme && theme.Trim().Length == 0)
            return "Donne un thème au dorlavan.";
        if (theme.Trim().Length > ConvoyRules.ThemeMaxLength)
            return $"Le thème a {ConvoyRules.ThemeMaxLength} caractères au plus.";
        if (route.Trim().Length > ConvoyRules.RouteMaxLength)
            return $"Le trajet a {ConvoyRules.RouteMaxLength} caractères au plus.";
        if (host.Trim().Length > ConvoyRules.NameMaxLength || mentor.Trim().Length > ConvoyRules.NameMaxLength)
            return $"Un nom a {ConvoyRules.NameMaxLength} caractères au plus.";
        if (maxPlayers.Trim().Length > 0 && (Whole(maxPlayers) is not { } players
                || players < 1 || players > ConvoyRules.MaxPlayersLimit))
            return $"Le nombre de joueurs va de 1 à {ConvoyRules.MaxPlayersLimit}.";
        if (notes.Trim().Length > ConvoyRules.NotesMaxLength)
            return $"Les notes ont {ConvoyRules.NotesMaxLength} caractères au plus.";
        return null;
    }

    /// <summary>
    /// The request of a form <see cref="Problem"/> lets through: every text trimmed, and an empty
    /// one left out so the server applies its default.
    /// </summary>
    public static ConvoyRequest Request(string kind, string date, string time, string duration,
        string? slot, string? slotDay, ConvoyCity city, string theme, string route, string host,
        string? mentor, string maxPlayers, string notes, string? reason) =>
        new(kind,
            LocalStart(date, time),
            Whole(duration),
            slot,
            slotDay,
            Text(theme),
            city.Id,
            Text(route),
            Text(host),
            Text(mentor),
            Whole(maxPlayers),
            Text(notes),
            Text(reason));

    private static string LocalStart(string date, string time) => $"{date.Trim()}T{time.Trim()}";

    private static int? Whole(string text) =>
        int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : null;

    private static string? Text(string? text) => text?.Trim() is { Length: > 0 } trimmed ? trimmed : null;
}
