using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Données de la carte d’un chauffeur, telle que la compose la vue.
/// Immuables : la vue les affiche telles quelles.
/// </summary>
/// <param name="PermitWeek">Décompte de points propre à la semaine affichée, ou null s’il est inconnu.</param>
/// <param name="CompanyOf">La fiche de la société du chauffeur, ou null s’il n’en fait partie d’aucune.</param>
/// <param name="HasPermit">Vrai si le chauffeur a un permis.</param>
/// <param name="Standing">Son rang ; null s’il n’en a pas.</param>
/// <param name="StandingEn">Même chose en anglais.</param>
/// <param name="WeekPlaces">Son classement sur une semaine.</param>
/// <param name="MonthPlaces">Idem sur un mois.</param>
/// <param name="Best">Ses records.</param>
/// <param name="English">Vrai pour l’affichage en anglais.</param>
public sealed record DriverCardView(
    string Name,
    string MemberSince,
    string? Company,
    string CompanySince,
    string PermitPoints,
    string PermitState,
    bool IsSuspended,
    double PermitFraction,
    string? PermitWeek,
    string WeekDeliveries,
    string WeekKm,
    string WeekRevenue,
    string AllDeliveries,
    string AllKm,
    string AllRevenue,
    IReadOnlyList<RankChip> Ranks,
    IReadOnlyList<TrendBar> Trend,
    IReadOnlyList<StatRow> Trucks,
    IReadOnlyList<StatRow> Road,
    IReadOnlyList<BadgeRow> Badges,
    DriverCompany? CompanyOf = null,
    bool HasPermit = true,
    string? Standing = null,
    string? StandingEn = null,
    string? Marks = null,
    IReadOnlyList<RankChip>? WeekPlaces = null,
    IReadOnlyList<RankChip>? MonthPlaces = null,
    IReadOnlyList<StatRow>? Best = null,
    bool CanOpenCompanyCard = false,
    bool IsMinimal = false,
    bool English = false)
{
    /// <summary>
    /// Only minimal cards hide the all-time totals; the all-time strings stay in the record either
    /// way.
    /// </summary>
    public bool HasAllTime => !IsMinimal;
    /// <summary>
    /// An empty string hides the member-since line. MemberSince must not be null, because Length is
    /// read without a check.
    /// </summary>
    public bool HasMemberSince => MemberSince.Length > 0;

    /// <summary>
    /// L’avis discret affiché sur la carte, dans la langue choisie.
    /// </summary>
    public string DiscreetNotice => Messages.CardDiscreetNotice(English);

    /// <summary>Vrai s’il a un rang à afficher.</summary>
    public bool HasStanding => Standing is not null;

    /// <summary>Vrai quand il y a un classement hebdomadaire ou mensuel à lire.</summary>
    public bool HasWeekPlaces => WeekPlaces is { Count: > 0 };
    /// <summary>
    /// A null list and an empty one both count as having no places.
    /// </summary>
    public bool HasMonthPlaces => MonthPlaces is { Count: > 0 };

    /// <summary>
    /// Vrai s’il a un rang mais aucune place en semaine ni en mois — une phrase à afficher plutôt que de
    /// laisser la colonne vide.
    /// </summary>
    public bool HasNoPlaces => HasStanding && !HasWeekPlaces && !HasMonthPlaces;

    /// <summary>
    /// Records show only when Best is non-null and holds at least one row.
    /// </summary>
    public bool HasBest => Best is { Count: > 0 };

    /// <summary>
    /// This tests the Company name, not CompanyOf, so the section can show while CompanyOf is null,
    /// and the reverse.
    /// </summary>
    public bool HasCompany => Company is not null;

    /// <summary>
    /// Trucks, Ranks, Trend, Road and Badges must not be null, since Count is read directly. An
    /// empty list hides its section.
    /// </summary>
    public bool HasTruck => Trucks.Count > 0;

    /// <summary>
    /// Only null hides the weekly permit count; an empty string still shows the section.
    /// </summary>
    public bool HasPermitWeek => PermitWeek is not null;

    public bool HasRanks => Ranks.Count > 0;

    public bool HasTrend => Trend.Count > 0;

    public bool HasRoad => Road.Count > 0;

    public bool HasBadges => Badges.Count > 0;
}
