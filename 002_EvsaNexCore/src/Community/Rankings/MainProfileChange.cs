/*
 * Holds one main-profile choice: key, chosen and seen times, first-sight mark.
 */
namespace EvsaNex.Core.Community.Rankings;
public sealed record MainProfileChange(string ProfileKey, DateTimeOffset ChosenAt, DateTimeOffset SeenAt, bool FirstSight = false);
