namespace EvsaNex.Core.Community;

/// <summary>Calendrier TMT pour le personnel : les mêmes slots/convois que la vue publique,
/// mais avec le créateur et la raison d'annulation visibles.</summary>
/// <param name="TimeZone">Fuseau IANA dans lequel les slots sont affichés (l'heure hôte du serveur).</param>
/// <param name="Slots">Les heures de départ quotidiennes, dans l'ordre chronologique.</param>
/// <param name="Convoys">Les convois de la semaine, dans l'ordre chronologique, enrichis staff.</param>
public sealed record StaffConvoyCalendar(
    string TimeZone,
    IReadOnlyList<ConvoySlotView> Slots,
    IReadOnlyList<StaffConvoyView> Convoys);
