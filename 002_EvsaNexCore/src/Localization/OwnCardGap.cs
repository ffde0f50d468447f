namespace EvsaNex.Core.Localization;

///<summary>Why the plugin says which driver this machine is : <see cref="NotShared"/>
///while the job carries no <c>driver_placeholder</c> (the leading driver didn't share a card),
///<see cref="NotAccepted"/> while the driver hasn't accepted its place in the job,
///<see cref="Unavailable"/> for the remaining unspecified driver cases.</summary>
public enum OwnCardGap
{
  /// <summary>
  /// NotShared covers the case where the job carries no driver_placeholder.
  /// </summary>
  NotShared,
  NotAccepted,
  Unavailable
}
