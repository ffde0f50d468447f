/*
 * Record holding a day count plus offence and refused counts.
 */
namespace EvsaNex.Core.Api;

public sealed record DutyDaysResult(int Days, int Offences, int Refused);
