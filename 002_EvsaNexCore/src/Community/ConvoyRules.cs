using System.Globalization;

namespace EvsaNex.Core.Community;

/// <summary>
/// Garde-fous d'une demande de slot : plafonds, formats et fonctions pures, sans dépendance
/// à une vue.
/// </summary>
public static class ConvoyRules
{
    /// <summary>Longueur max du thème (titre du dorlavan).</summary>
    public const int ThemeMaxLength = 80;

    /// <summary>Longueur max du trajet.</summary>
    public const int RouteMaxLength = 160;

    /// <summary>Longueur max d'un nom : slot, bannière, ville.</summary>
    public const int NameMaxLength = 64;

    /// <summary>Longueur max des notes.</summary>
    public const int NotesMaxLength = 500;

    /// <summary>Durée mini (min).</summary>
    public const int MinDurationMinutes = 30;

    /// <summary>Durée max (min), 8 h.</summary>
    public const int MaxDurationMinutes = 480;

    /// <summary>Capacité max d'un dorlavan.</summary>
    public const int MaxPlayersLimit = 128;

    /// <summary>Horizon max d'une demande, en jours.</summary>
    public const int MaxDaysAhead = 365;

    /// <summary>Format ISO minute du départ local calendrier.</summary>
    public const string LocalFormat = "yyyy-MM-dd'T'HH:mm";

    /// <summary>Format ISO du jour (semaine) d'une instance de slot hebdo.</summary>
    public const string DayFormat = "yyyy-MM-dd";

    /// <summary>Durée par défaut de l'accueil (type « welcome »).</summary>
    public const int WelcomeDurationMinutes = 120;

    /// <summary>Durée selon le type de sortie choisi à la demande de slot : l'accueil 2 h, les
    /// autres types 3 h.</summary>
    /// <param name="kind">Le type de sortie courant.</param>
    /// <returns>Durée par défaut en minutes.</returns>
    public static int DefaultDuration(string kind) =>
        kind == "welcome" ? WelcomeDurationMinutes : 180;

    /// <summary>Parse un départ local 'yyyy-MM-dd'T'HH:mm' (invariant, wall-clock).</summary>
    /// <param name="text">La saisie.</param>
    /// <returns>Le DateTime minute (Kind Unspecified — instant local du serveur), ou null.</returns>
    public static DateTime? ParseLocal(string? text)
    {
        // Trimming first matters because the None style rejects leading or trailing spaces, and a
        // null input simply fails to parse and yields null. The format is exact, so
        // "2025-03-07T18:30" parses, but "2025-3-7T18:30" and any value with seconds are rejected.
        // SpecifyKind keeps the result as a server wall-clock time, so nothing converts it as if
        // it were UTC or machine-local.
        return DateTime.TryParseExact(
            text?.Trim(),
            LocalFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var when)
            ? DateTime.SpecifyKind(when, DateTimeKind.Unspecified)
            : null;
    }

    /// <summary>Parse le jour d'instance 'yyyy-MM-dd' d'un slot.</summary>
    /// <param name="text">La saisie.</param>
    /// <returns>La date, ou null.</returns>
    public static DateOnly? ParseDay(string? text)
    {
        // Like ParseLocal, this trims first and needs the exact format, so "2025-03-07" parses and
        // "07/03/2025" or a value with a time part returns null. A null or blank input also gives
        // null, never an exception.
        return DateOnly.TryParseExact(
            text?.Trim(),
            DayFormat,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var day)
            ? day
            : null;
    }

    /// <summary>Nom anglais d'un jour, en minuscules.</summary>
    /// <param name="day">Le jour.</param>
    /// <returns>«sunday», «saturday», etc.</returns>
    public static string WeekdayName(DayOfWeek day) => day.ToString().ToLowerInvariant();
}
