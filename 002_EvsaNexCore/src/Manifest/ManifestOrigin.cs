namespace EvsaNex.Core.Manifest;

///<summary>Where the effective manifest came from, so the app can tell the member.</summary>
public enum ManifestOrigin
{
  ///<summary>Just downloaded, verified, and the offline copy was updated.</summary>
  Fresh,
  ///<summary>Download failed; using the offline copy.</summary>
  KeptOffline,
  ///<summary>Just downloaded, but it was not valid; using the offline copy.</summary>
  KeptOverInvalid,
  ///<summary>Just downloaded, but it was older than the offline copy, which was kept.</summary>
  KeptOverOlder
}
