/*
 * Records for a ticket's points and fines, a permit entry linking offence, ticket and expiry, and
 * a point loss.
 */
using System;
namespace EvsaNex.Core.Journal;

public sealed record Ticket(
    int Points,
    long? Fine,
    long? FineMax,
    TicketNote Note,
    bool IsGreatExcess = false,
    bool IsFourthGreatExcess = false,
    int? ExcessKmh = null)
{
    public static Ticket Nothing(TicketNote note) => new(0, null, null, note, false, false, null);
}

public sealed record PermitEntry(Offence Offence, Ticket Ticket, DateTimeOffset ExpiresAt)
{
    public int Points => Ticket.Points;
    /// <summary>
    /// Without Left set, Remaining equals the ticket's full Points.
    /// </summary>
    public int Remaining => Left ?? Points;
    public int? Left { get; init; }
    public bool IsRecovered { get; init; }
}

public sealed record PermitLoss(string OffenceId, DateTimeOffset At, int Points);
