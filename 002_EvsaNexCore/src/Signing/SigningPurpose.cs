namespace EvsaNex.Core.Signing;

///<summary>What a detached signature vouches for. A signature made for one purpose names a
///different message than the same bytes would under another, so carrying a value intended for one
///branch into another fails verification instead of silently substituting what gets checked.</summary>
public enum SigningPurpose
{
  ///<summary>The client binary under a version the manifest announces someone may update to.</summary>
  Update,
  ///<summary>A manifest document's signed page (and only one).</summary>
  Manifest,
  ///<summary>Community-shared game content (save backups, for now).</summary>
  CommunityContent
}
