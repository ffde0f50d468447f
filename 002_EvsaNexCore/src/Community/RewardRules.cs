using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Community;

/// <summary>
/// Les règles pures du jeu "actif", gardées ensemble et sans réseau. Elles
/// répondent à trois questions, et rien d'autre :
/// <list type="bullet"><item>quand commence une journée de jeu (minuit à Montréal) et comment on la nomme ;</item>
/// <item>ce qui compte comme temps joué, ventilé par jour de jeu ;</item>
/// <item>la chance de bonbon du jour, et si elle est gagnée.</item></list>
/// <para>Le jour de jeu est l'axe de tout — pas l'heure d'un joueur. Tous les joueurs vivent
/// au même fuseau ; ainsi un gagnant <b>aujourd'hui</b> l'est pour tout le monde.</para></summary>
public static class RewardRules
{
    /// <summary>Le fuseau d'une JOURNÉE DE JEU : le bloc Est canadien, sur sa clé IANA.</summary>
    public const string DayZoneId = "America/Toronto";

    /// <summary>Le temps JOUÉ d'un bonbon : 1 h 30.</summary>
    public const int DefaultQualifyingSeconds = 5_400;

    /// <summary>La chance de base d'un bonbon, en ppm : 1 %.</summary>
    public const int DefaultBaseChancePpm = 10_000;

    /// <summary>Le bonus quotidien, en ppm : 0,5 point.</summary>
    public const int DefaultStepPpm = 5_000;

    /// <summary>Le plafond, en ppm : 10 % — atteint en 19 journées.</summary>
    public const int DefaultCapPpm = 100_000;

    /// <summary>1 000 000 = 100 %.</summary>
    public const int PpmScale = 1_000_000;

    /// <summary>Version du texte de consentement que CE code sait présenter.</summary>
    public const int ConsentTextVersion = 3;

    /// <summary>Le code de raison d'un launcher trop ancien pour le consentement demandé.</summary>
    public const string LauncherUpdateRequired = "launcher_update_required";

    /// <summary>Le domaine d'un tirage : en tête du message signé et de chaque ligne de chaîne.</summary>
    public const string RollDomain = "overdrive-rewards-v1";

    /// <summary>Vrai si le launcher nommé par l'agent utilisateur présente le texte de consentement.</summary>
    public static bool ShowsConsentText(string userAgent)
    {
        // A user agent with no readable launcher version gets false, so consent text is never
        // assumed shown.
        var version = LauncherHttp.VersionOf(userAgent);
        return version is not null && version >= ConsentTextLauncher;
    }

    /// <summary>Vrai si la version de consentement demandée dépasse celle que ce code sait présenter.</summary>
    public static bool NeedsNewerLauncher(int requiredConsentVersion) => requiredConsentVersion > ConsentTextVersion;

    /// <summary>La version de consentement à envoyer, ou null si un launcher plus récent est requis.</summary>
    public static int? ConsentToSend(int requiredConsentVersion) =>
        NeedsNewerLauncher(requiredConsentVersion) ? null : ConsentTextVersion;

    /// <summary>À partir de cette version le launcher présente le texte de consentement.</summary>
    public static readonly Version ConsentTextLauncher = new(0, 9, 3);

    /// <summary>Le fuseau de la journée de jeu, résolu UNE fois ; à défaut, le bloc Est
    /// CODÉ EN DUR.</summary>
    private static readonly Lazy<TimeZoneInfo> Zone = new(static () =>
        EventTimes.FindZone(DayZoneId) ?? EasternRules);

    /// <summary>Le bloc Est canadien codé en dur : UTC−5, heure avancée d'une heure du deuxième
    /// dimanche de mars au premier dimanche de novembre, à 2 h.</summary>
    public static readonly TimeZoneInfo EasternRules = TimeZoneInfo.CreateCustomTimeZone(
        "Overdrive/Eastern",
        TimeSpan.FromHours(-5),
        "Heure de l'Est",
        "HNE",
        "HAE",
        [
            TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
                new DateTime(2007, 1, 1),
                DateTime.MaxValue.Date,
                TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 2, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 11, 1, DayOfWeek.Sunday)),
        ]);

    /// <summary>Le hash précédent du premier chaînon : 64 zéros.</summary>
    public static readonly string GenesisHash = new('0', 64);

    /// <summary>Vrai si le fuseau de la journée de jeu est résolu.</summary>
    public static bool HasDayZone => Zone.Value is not null;

    /// <summary>Le fuseau de la journée de jeu — ou, à défaut, le repli.</summary>
    public static TimeZoneInfo DayZone => Zone.Value ?? EasternRules;

    /// <summary>Le jour de JEU d'un instant : sa date à minuit heure de Montréal.</summary>
    public static DateOnly DayOf(DateTimeOffset moment)
    {
        // Converting with the zone applies daylight saving, so the date is the Eastern calendar
        // date, not the UTC one.
        var local = TimeZoneInfo.ConvertTime(moment, DayZone);
        return DateOnly.FromDateTime(local.DateTime);
    }

    /// <summary>Le moment où commence un jour de jeu — minuit à Montréal, en son décalage.</summary>
    public static DateTimeOffset StartOf(DateOnly day)
    {
        // Midnight never falls in the 2 a.m. transition gap, so the offset looked up for it is
        // always defined.
        var local = day.ToDateTime(TimeOnly.MinValue, DateTimeKind.Unspecified);
        return new DateTimeOffset(local, DayZone.GetUtcOffset(local));
    }

    /// <summary>Le moment où finit un jour de jeu — minuit suivant, exclu. L'intervalle est
    /// [début, fin) : collé d'un jour au suivant, sans trou ni double.</summary>
    public static DateTimeOffset EndOf(DateOnly day) => StartOf(day.AddDays(1));

    /// <summary>Le jour tel qu'il se lit dans les messages et les signatures — AAAA-MM-JJ,
    /// culture invariante : jamais le format de l'horloge du poste.</summary>
    public static string Format(DateOnly day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Only the exact yyyy-MM-dd form parses; a null, a time part or a local date format returns
    /// false.
    /// </summary>
    public static bool TryParseDay(string? text, out DateOnly day) =>
        DateOnly.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);

    /// <summary>Le temps joué entre deux instants, ventilé par jour de jeu (secondes entières,
    /// arrondies) — pour qu'une période croise proprement un minuit.</summary>
    public static IReadOnlyList<(DateOnly Day, int Seconds)> Split(DateTimeOffset from, DateTimeOffset to)
    {
        // Empty or reversed intervals (from >= to) yield an empty list.
        var portions = new List<(DateOnly Day, int Seconds)>();
        while (from < to)
        {
            // Each pass advances to the next game-day midnight or to the end, so a period crossing
            // two midnights gives three portions.
            var day = DayOf(from);
            var midnight = EndOf(day);
            var until = midnight < to ? midnight : to;
            // Rounding happens per portion, so the sum can differ from the whole interval by a
            // second or so; a portion that rounds to 0 is dropped.
            var seconds = (int)Math.Round((until - from).TotalSeconds);
            if (seconds > 0)
            {
                portions.Add((day, seconds));
            }
            from = until;
        }
        return portions;
    }

    /// <summary>La série du jour : 1 + les jours précédents JOUÉS sans chance gagnée, consécutifs
    /// en jour de jeu. Un jour non joué ou gagné casse la série. <paramref name="lookBack"/>
    /// borne le calcul.</summary>
    public static int Streak(DateOnly day, IReadOnlySet<DateOnly> qualifyingDays, IReadOnlySet<DateOnly> candyWinDays, int lookBack)
    {
        // Today itself always counts, so with no history the streak is 1 and the chance is the
        // base.
        var streak = 1;
        for (var back = 1; back <= lookBack; back++)
        {
            var previous = day.AddDays(-back);
            // A gap day or a won day ends the streak; a win resets the climb back to base.
            if (!qualifyingDays.Contains(previous) || candyWinDays.Contains(previous))
            {
                break;
            }
            streak++;
        }
        return streak;
    }

    /// <summary>Le nombre maximal de jours à remonter pour que la série atteigne le plafond.
    /// Hors plafond atteignable : 0.</summary>
    public static int LookBackFor(int basePpm, int stepPpm, int capPpm) =>
        stepPpm > 0 && capPpm > basePpm ? (int)Math.Ceiling((double)(capPpm - basePpm) / stepPpm) : 0;

    /// <summary>La chance du jour en ppm ENTIERS, clampée à [0, plafond] : base + pas × (série − 1).
    /// Le clamp à 0 empêche un pas NÉGATIF de donner une chance hors bornes.</summary>
    public static int CandyChancePpm(int streak, int basePpm = DefaultBaseChancePpm, int stepPpm = DefaultStepPpm, int capPpm = DefaultCapPpm) =>
        (int)Math.Clamp(basePpm + (long)stepPpm * Math.Max(0, streak - 1), 0, Math.Min(capPpm, PpmScale));

    /// <summary>Le message signé d'un tirage : domaine INVARIANT + le jour canonique —
    /// pas de culture.</summary>
    public static string RollMessage(string publicId, DateOnly day, string kind) =>
        $"{RollDomain}|{publicId}|{Format(day)}|{kind}";

    /// <summary>Le tirage entier [0, 1 000 000) : 8 premiers octets BIG-endian du tag HMAC-SHA256.</summary>
    public static int RollPpm(ReadOnlySpan<byte> seed, string publicId, DateOnly day, string kind)
    {
        Span<byte> tag = stackalloc byte[32];
        HMACSHA256.HashData(seed, Encoding.UTF8.GetBytes(RollMessage(publicId, day, kind)), tag);
        // Taking the value modulo 1 000 000 gives 0..999 999; a 64-bit value makes the bias of the
        // modulo negligible.
        return (int)(BinaryPrimitives.ReadUInt64BigEndian(tag) % PpmScale);
    }

    /// <summary>Gagnant SSI le tirage tombe dans la chance du jour (strict) : à 0 % JAMAIS gagnant,
    /// à 100 % TOUJOURS — pas d'état spécial.</summary>
    public static bool IsWin(int rollPpm, int chancePpm) => rollPpm < chancePpm;

    /// <summary>L'engagement : SHA-256 de la graine, en hex minuscule.</summary>
    public static string Commitment(ReadOnlySpan<byte> seed) =>
        Convert.ToHexStringLower(SHA256.HashData(seed));

    /// <summary>La ligne canonique du tirage. Ses dates sont des JOURS
    /// (<see cref="Format(DateOnly)"/>) ; seul <paramref name="at"/> est un instant,
    /// formaté à la microseconde en UTC. La graine n'y entre JAMAIS — l'engagement la porte.</summary>
    public static string ChainLine(long seq, DateOnly drawnOn, DateOnly day, string kind, int chancePpm, int rollPpm, string outcome, string? winner, string commitment, DateTimeOffset at, string salt) =>
        FormattableString.Invariant($"{RollDomain}|{seq}|{Format(drawnOn)}|{Format(day)}|{kind}|{chancePpm}|{rollPpm}|{outcome}|{winner ?? ""}|{commitment}|{at.UtcDateTime:yyyy-MM-dd'T'HH:mm:ss.ffffff'Z'}|{salt}");

    /// <summary>Un sel aléatoire de 16 octets, en hex minuscule.</summary>
    public static string NewSalt() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));

    /// <summary>Le hash du chaînon : SHA-256 du précédent et du digest de la ligne, joints
    /// d'un saut de ligne. Pure.</summary>
    public static string ChainHash(string previousHash, string line) =>
        ChainHashFromDigest(previousHash, LineDigest(line));

    /// <summary>Le hash du chaînon à partir du DIGEST de sa ligne : SHA-256 du
    /// précédent, du saut de ligne et du digest.</summary>
    public static string ChainHashFromDigest(string previousHash, string lineDigest) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(previousHash + "\n" + lineDigest)));

    /// <summary>Le SHA-256 d'une ligne, en hex minuscule.</summary>
    public static string LineDigest(string line) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(line)));

    /// <summary>Les ppm lisibles par un joueur : 12,5 %, 1 %, jamais 5.031913E-06.</summary>
    public static string PercentText(int ppm) => $"{PercentNumber(ppm)} %";

    public static string PercentNumber(int ppm)
    {
        var percent = ppm / 10_000d;
        // Whole percents print without decimals: 10 000 ppm gives "1", 125 000 gives "12,5", 5 000
        // gives "0,5"; the decimal point becomes a comma.
        return percent.ToString(percent % 1 == 0 ? "0" : "0.0#", CultureInfo.InvariantCulture).Replace('.', ',');
    }
}
