namespace EvsaNex.Core.Manifest;

///<summary>A recurring window of the calendar year. <see cref="None"/> means none.</summary>
public enum Season
{
  /// <summary>
  /// None means the item belongs to no season window.
  /// </summary>
  None,
  Winter,
  Summer
}
