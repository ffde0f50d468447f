namespace EvsaNex.Core.Community;

/// <summary>La requête d'un battement : l'odomètre brut du jeu, les minutes de jeu, la pause,
/// un plafond de secondes en mouvement, le poste, et l'état des amendes s'il est connu.</summary>
public sealed record HeartbeatRequest(string Session, int Seq, double OdometerKm, long GameMinutes, bool Paused, int MovingSeconds, string Device, string? Fines = null, DateTimeOffset? FinesSince = null);

/// <summary>L'état des amendes côté serveur.
/// <list type="bullet"><item><c>on</c> : les amendes sont actives ;</item>
/// <item><c>off</c> : les amendes sont désactivées ;</item>
/// <item><c>unknown</c> : l'état n'est pas connu.</item></list>
/// <para><paramref name="CountsFrom"/> dit à partir de quand l'état compte, et
/// <paramref name="Counts"/> s'il compte déjà.</para></summary>
public sealed record RewardFinesView(string State, DateTimeOffset? CountsFrom, bool Counts, int DelayHours);

/// <summary>
/// Maps the fines view to a soft reason: "on" but not counting yet means waiting, any other
/// non-counting state means off.
/// </summary>
public static class RewardFines
{
    /// <summary>Les raisons DOUCES du catalogue.</summary>
    public const string Off = "fines_off";
    /// <summary>
    /// Reason only returns this code or Off, and IsReason accepts exactly these two.
    /// </summary>
    public const string Waiting = "fines_waiting";

    /// <summary>La vue des amendes : l'état connu, depuis quand il compte, s'il compte
    /// maintenant, et le délai en heures.</summary>
    public static RewardFinesView View(string? state, DateTimeOffset? since, DateTimeOffset? stateChangedAt, DateTimeOffset launchAt, TimeSpan delay, DateTimeOffset now)
    {
        // Any state other than "on" or "off", including null, is treated as "unknown".
        var known = state is "on" or "off" ? state : "unknown";
        var countsFrom = Community.Rankings.FinesRule.ShownFrom(known, since, stateChangedAt, launchAt, delay);
        // MinValue from ShownFrom means there is no start date, so the view reports the launch
        // moment instead; the delay is rounded to whole hours.
        return new(known, countsFrom == DateTimeOffset.MinValue ? launchAt : countsFrom, Community.Rankings.FinesRule.IsShown(countsFrom, now), (int)Math.Round(delay.TotalHours));
    }

    /// <summary>La raison douce quand les amendes ne comptent pas encore, sinon null.</summary>
    public static string? Reason(RewardFinesView? fines) =>
        fines is { Counts: false } ? fines.State == "on" ? Waiting : Off : null;

    /// <summary>Une raison DOUCE du backend, parmi celles du catalogue.</summary>
    public static bool IsReason(string? code) => code is Off or Waiting;
}

/// <summary>La réponse du backend à un battement.
/// <para><paramref name="Credited"/> est le crédit serveur en secondes entières ;
/// <paramref name="TodaySeconds"/> les secondes du jour ; <paramref name="NextSeq"/> dit où
/// reprendre.</para></summary>
public sealed record HeartbeatResult(int Credited, int TodaySeconds, int QualifyingSeconds, int NextSeq, string Reason);

/// <summary>
/// Turns a free-text outcome into a short code that contains only lowercase letters, digits, '_'
/// and spaces.
/// </summary>
public static class HeartbeatLog
{
    /// <summary>Un code court et sûr tiré d'une issue : minuscules, chiffres, '_' et espaces,
    /// 48 caractères au plus, sinon "unknown".</summary>
    public static string Code(string outcome)
    {
        // A null outcome is accepted and ends up as "unknown"; any character outside a-z, 0-9, '_'
        // and space is removed rather than replaced.
        var value = new string((outcome ?? string.Empty).ToLowerInvariant().Where(static ch =>
            (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch is '_' or ' ').ToArray()).Trim();
        // Trimming happens before the length check, so whitespace alone also gives "unknown";
        // longer codes are cut to exactly 48 characters.
        return value.Length == 0 ? "unknown" : value.Length <= 48 ? value : value[..48];
    }
}
