namespace EvsaNex.Core.Mods;

///<summary>Why an installed file does not match what its manifest entry declares.</summary>
public enum ModVerificationFailure
{
  ///<summary>Present at a different byte size — the cheap check, so the first one reported.</summary>
  WrongSize,
  ///<summary>Right size, still not the declared file — possibly damaged, possibly not the file at all.</summary>
  WrongHash,
  ///<summary>The verifying copy needs more free space on this drive than is left.</summary>
  NotEnoughDiskSpace
}
