using System.Collections.Generic;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Carte d'entreprise sur le profil : titre, ligne d'identité,
/// périodes, rangs, trend et liste des chauffeurs.
/// </summary>
public sealed record CompanyCardView(
    string Title,
    string Line,
    IReadOnlyList<CompanyPeriodColumn> Periods,
    IReadOnlyList<RankChip> Ranks,
    IReadOnlyList<TrendBar> Trend,
    IReadOnlyList<CompanyDriverRow> Drivers)
{
    /// <summary>
    /// True only when at least one rank chip exists, so an empty list reads as false and lets a
    /// view drop the section.
    /// </summary>
    public bool HasRanks => Ranks.Count > 0;
    /// <summary>
    /// Mirrors HasRanks: an empty trend list yields false.
    /// </summary>
    public bool HasTrend => Trend.Count > 0;
}
