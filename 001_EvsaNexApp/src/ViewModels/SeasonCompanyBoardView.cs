using System.Collections.Generic;
using EvsaNex.Core;

namespace EvsaNex.App.ViewModels;

/// <summary>Podium des entreprises sur le profil du chauffeur pour une saison.</summary>
public sealed record SeasonCompanyBoardView(string Title, IReadOnlyList<CompanyPodiumLine> Lines);

/// <summary>Une ligne du podium entreprise.</summary>
public sealed record CompanyPodiumLine(string Text, System.Windows.Media.Brush Brush, System.Windows.Media.Geometry? Shape, bool IsDisbanded)
{
    /// <summary>
    /// False when Shape is null. Brush and Text are still set, so a line without a shape keeps its
    /// colour and label.
    /// </summary>
    public bool HasShape => Shape is not null;
}
