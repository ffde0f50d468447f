namespace EvsaNex.App.ViewModels;

/// <summary>
/// One totals row of a fiche: its caption, then the deliveries, the distance
/// and the revenue as shown.
/// </summary>
public sealed record FicheTotals(string Caption, string Deliveries, string Km, string Revenue);
