namespace EvsaNex.Core.Troubleshoot;

///<summary>Where the effective rules document came from, for the app to say.</summary>
public enum RulesOrigin
{
  ///<summary>Nothing was fetched, or the fetch failed and nothing was kept.</summary>
  BuiltIn,
  ///<summary>A previous fetch's verified copy, kept after the fetch failed.</summary>
  Kept,
  ///<summary>Fetched, verified, and saved as the offline copy.</summary>
  Online
}
