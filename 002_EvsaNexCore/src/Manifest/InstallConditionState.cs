namespace EvsaNex.Core.Manifest;

///<summary>Why an install condition fails : the partner doesn't hold the file at all
///(<see cref="PartnerAbsent"/>), is mid-download of it (<see cref="PartnerDownloading"/>), holds it
///past the end of its download (<see cref="PartnerInactive"/>), or no path is checked
///(<see cref="PathMissing"/>).</summary>
public enum InstallConditionState
{
  /// <summary>
  /// Holds is the only passing state; every other value names the reason the condition fails.
  /// </summary>
  Holds,
  PartnerAbsent,
  PartnerDownloading,
  PathMissing,
  PartnerInactive
}
